/*
 * Declares three empty ObservableCollection<MultiSpecClass> subclasses. Being separate types lets
 * each list be told apart by its type, while all three keep the collection's change notification.
 */
using System.Collections.ObjectModel;

namespace seltalor.MyClass
{
    /// <summary>
    /// 第1、2、3类规格的可选值，放在应用资源 KeyMultiSpec1Collection、KeyMultiSpec2Collection、KeyMultiSpec3Collection 中
    /// </summary>
    public class MultiSpec1Collection : ObservableCollection<MultiSpecClass>
    {
    }

    public class MultiSpec2Collection : ObservableCollection<MultiSpecClass>
    {
    }

    public class MultiSpec3Collection : ObservableCollection<MultiSpecClass>
    {
    }
}
