"""Converts a robot JSON package written by Armature's Assembly Export into a USDA stage.

Usage: python3 robot_json_package_to_usd.py --input-json J --output-usd U [--robot-name N]
"""

import argparse
import json
import os
import sys

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))

import robot_usd_exporter  # noqa: E402  (lives next to this script)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--input-json", required=True, help="robot JSON package")
    parser.add_argument("--output-usd", required=True, help="USDA file to write")
    parser.add_argument("--robot-name", help="name of the robot prim (default: robot_name in the JSON)")
    args = parser.parse_args()

    try:
        with open(args.input_json, encoding="utf-8-sig") as handle:
            package = json.load(handle)
    except (OSError, ValueError) as error:
        print("Cannot read robot JSON package '%s': %s" % (args.input_json, error), file=sys.stderr)
        return 1

    print(robot_usd_exporter.export_usd(package, args.output_usd, args.robot_name))
    return 0


if __name__ == "__main__":
    sys.exit(main())
