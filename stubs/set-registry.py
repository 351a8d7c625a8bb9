#!/usr/bin/env python3
"""Sets string values under HKCU\\SOFTWARE\\IXVIRIO\\UpdateBIM in Mono's registry
(~/.mono/registry), where the add-in reads its settings under Mono.
    stubs/set-registry.py NAME VALUE [NAME VALUE ...]"""
import os, sys
import xml.etree.ElementTree as ET

folder = os.path.expanduser("~/.mono/registry/CurrentUser/software/ixvirio/updatebim")
os.makedirs(folder, exist_ok=True)
path = os.path.join(folder, "values.xml")
root = ET.parse(path).getroot() if os.path.exists(path) else ET.Element("values")
args = sys.argv[1:]
for name, value in zip(args[0::2], args[1::2]):
    for old in [v for v in root.findall("value") if v.get("name") == name]:
        root.remove(old)
    ET.SubElement(root, "value", name=name, type="string").text = value
ET.ElementTree(root).write(path, encoding="utf-8")
