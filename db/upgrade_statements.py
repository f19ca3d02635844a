#!/usr/bin/env python3
# Prints, in order, the SQL that DBClass.UpdateDBStructure runs (UpdateV2 ... UpdateV17),
# one statement per line ending in ';', for a check against a database at version 1.
# The version stamp's date expression is written as NOW().
import re
import sys

src = open(sys.argv[1], encoding="utf-8-sig").read()
src = re.sub(r"//[^\n]*", "", src)
NOW = "PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now))"

for m in re.finditer(r"MysqlClass\.(ExecuteSQL|ExistedData)\(", src):
    i, depth, parts = m.end(), 1, []
    while depth:
        c = src[i]
        if c == '"':
            j = i + 1
            while src[j] != '"':
                j += 2 if src[j] == "\\" else 1
            parts.append(src[i + 1:j].replace('\\"', '"'))
            i = j + 1
            continue
        if src.startswith(NOW, i):
            parts.append("NOW()")
            i += len(NOW)
            continue
        if c == "(":
            depth += 1
        elif c == ")":
            depth -= 1
        elif c not in "+ \t\r\n":
            sys.exit("unexpected code in statement near: " + src[i:i + 60])
        i += 1
    print("".join(parts).strip().rstrip(";") + ";")
