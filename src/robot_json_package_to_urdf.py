#!/usr/bin/env python3
"""Convert an Armature robot JSON package into a URDF file with binary STL meshes.

Run by the Assembly Export URDF component:

    python3 robot_json_package_to_urdf.py --input-json robot.json --output-urdf robot.urdf --robot-name Robot

The meshes go to <urdf stem>_assets/meshes next to the .urdf and are referenced by a
path relative to it. Standard library only.

Frames: the package holds world coordinates in Rhino document units. Each URDF link frame
is world-aligned and sits at the origin of the joint that makes the link a child (the root
link's frame is the world origin). Meshes, centres of mass and joint origins are offset
accordingly and scaled into meters. Sensors have no core URDF element and are skipped.
"""

import argparse
import json
import math
import os
import struct
import sys
import xml.etree.ElementTree as ET

import robot_usd_exporter  # lives next to this script

METERS_PER_UNIT = {"m": 1.0, "mm": 0.001, "cm": 0.01, "in": 0.0254, "ft": 0.3048}


def fmt(values):
    return " ".join("%.9g" % (v + 0.0) for v in values)


def sub(a, b):
    return [a[0] - b[0], a[1] - b[1], a[2] - b[2]]


def mesh_frame(link):
    """Origin and rotation of the frame the link's mesh data is expressed in.

    A link built with "Use Link Frame" stores its mesh (and centre of mass) in that frame;
    its transform is a row-major 4x4 whose rows are the plane's X, Y, Z axes and origin.
    Otherwise the mesh is in world coordinates.
    """
    t = link.get("transform")
    if not t or len(t) < 16:
        return [0.0, 0.0, 0.0], [[1.0, 0.0, 0.0], [0.0, 1.0, 0.0], [0.0, 0.0, 1.0]]
    rotation = [[t[0], t[4], t[8]], [t[1], t[5], t[9]], [t[2], t[6], t[10]]]
    return [t[12], t[13], t[14]], rotation


def rotate(r, v):
    return [sum(r[i][j] * v[j] for j in range(3)) for i in range(3)]


def rpy(r):
    """URDF roll/pitch/yaw (fixed X, Y, Z) of a rotation matrix."""
    roll = math.atan2(r[2][1], r[2][2])
    pitch = math.atan2(-r[2][0], math.hypot(r[2][1], r[2][2]))
    yaw = math.atan2(r[1][0], r[0][0])
    return [roll, pitch, yaw]


def triangles(mesh):
    """Triangles (index triples) of a mesh, fanning any face with more than three indices."""
    for face in mesh.get("faces") or []:
        for k in range(1, len(face) - 1):
            yield face[0], face[k], face[k + 1]


def write_stl(path, mesh, scale):
    vertices = [[c * scale for c in v] for v in mesh.get("vertices") or []]
    tris = list(triangles(mesh))
    with open(path, "wb") as f:
        f.write(b"Armature URDF export".ljust(80, b"\0"))
        f.write(struct.pack("<I", len(tris)))
        for a, b, c in tris:
            p0, p1, p2 = vertices[a], vertices[b], vertices[c]
            u, w = sub(p1, p0), sub(p2, p0)
            n = [u[1] * w[2] - u[2] * w[1], u[2] * w[0] - u[0] * w[2], u[0] * w[1] - u[1] * w[0]]
            length = math.sqrt(n[0] ** 2 + n[1] ** 2 + n[2] ** 2) or 1.0
            f.write(struct.pack("<12fH", *[x / length for x in n], *p0, *p1, *p2, 0))
    return len(tris)


def add_origin(parent, xyz, rpy_values=None):
    origin = ET.SubElement(parent, "origin", xyz=fmt(xyz))
    origin.set("rpy", fmt(rpy_values or [0.0, 0.0, 0.0]))


def add_inertial(link_el, link, frame_origin, scale):
    """<inertial>: mass in kg, origin at the centre of mass, inertia about it.

    Mass derived from a material density was computed as volume (document units^3) times
    density, so it scales by scale^3 and the mesh inertia by scale^5. Typed or default
    masses are already kg; their mesh inertia (mass / volume * unit^5) and typed diagonal
    inertias (kg * unit^2) scale by scale^2. Centres of mass are in the mesh's frame.
    """
    from_volume = not link.get("mass_is_explicit") and link.get("material_properties") is not None
    mass = float(link.get("mass", 1.0)) * (scale ** 3 if from_volume else 1.0)

    origin, rotation = mesh_frame(link)
    box_centre, box_diagonal = robot_usd_exporter.box_inertia(mass, link.get("collision_mesh") or {})
    com = link.get("center_of_mass") or box_centre
    com_world = [origin[i] + rotate(rotation, com)[i] for i in range(3)]

    full, diagonal = link.get("inertia_full"), link.get("diagonal_inertia")
    if full:
        ixx, iyy, izz, ixy, ixz, iyz = [x * scale ** (5 if from_volume else 2) for x in full]
    else:
        # Typed diagonal inertia, else (open mesh) a solid box the size of the collision mesh's bounds.
        ixx, iyy, izz = [x * scale ** 2 for x in (diagonal or box_diagonal)]
        ixy = ixz = iyz = 0.0

    inertial = ET.SubElement(link_el, "inertial")
    add_origin(inertial, [x * scale for x in sub(com_world, frame_origin)], rpy(rotation))
    ET.SubElement(inertial, "mass", value=fmt([mass]))
    ET.SubElement(inertial, "inertia", ixx=fmt([ixx]), ixy=fmt([ixy]), ixz=fmt([ixz]),
                  iyy=fmt([iyy]), iyz=fmt([iyz]), izz=fmt([izz]))


def add_link(robot, link, frame_origin, scale, meshes_dir, urdf_dir):
    name = link.get("export_name") or link["name"]
    link_el = ET.SubElement(robot, "link", name=name)
    if not link.get("static"):
        add_inertial(link_el, link, frame_origin, scale)

    origin, rotation = mesh_frame(link)
    mesh_xyz = [x * scale for x in sub(origin, frame_origin)]
    counts = {}
    for kind in ("visual", "collision"):
        mesh = link.get(kind + "_mesh") or {}
        stl_path = os.path.join(meshes_dir, "%s_%s.stl" % (name, kind))
        counts[kind] = write_stl(stl_path, mesh, scale)
        element = ET.SubElement(link_el, kind)
        add_origin(element, mesh_xyz, rpy(rotation))
        geometry = ET.SubElement(element, "geometry")
        relative = os.path.relpath(stl_path, urdf_dir).replace(os.sep, "/")
        ET.SubElement(geometry, "mesh", filename=relative)
        material = link.get("visual_material")
        if kind == "visual" and material:
            color = list(material.get("color") or [0.5, 0.5, 0.5])[:3]
            material_el = ET.SubElement(element, "material", name=material.get("name") or name + "_material")
            ET.SubElement(material_el, "color", rgba=fmt(color + [material.get("opacity", 1.0)]))
    return counts


def add_joint(robot, joint, link_names, frames, scale, mimic):
    kind = joint.get("joint_type", "fixed")
    has_limits = "lower_limit" in joint and "upper_limit" in joint
    unbounded = has_limits and min(abs(joint["lower_limit"]), abs(joint["upper_limit"])) >= robot_usd_exporter.UNBOUNDED_LIMIT
    if kind == "revolute" and (not has_limits or unbounded):
        kind, has_limits = "continuous", False
    name = joint.get("export_name") or joint["name"]
    parent, child = joint["parent"].lower(), joint["child"].lower()

    joint_el = ET.SubElement(robot, "joint", name=name, type=kind)
    origin = joint.get("origin") or [0.0, 0.0, 0.0]
    add_origin(joint_el, [x * scale for x in sub(origin, frames[parent])])
    ET.SubElement(joint_el, "parent", link=link_names[parent])
    ET.SubElement(joint_el, "child", link=link_names[child])
    if kind == "fixed":
        return name

    axis = joint.get("axis") or [0.0, 0.0, 1.0]
    length = math.sqrt(sum(a * a for a in axis)) or 1.0
    ET.SubElement(joint_el, "axis", xyz=fmt([a / length for a in axis]))

    limit = ET.SubElement(joint_el, "limit")
    if has_limits:
        # Revolute limits are degrees, prismatic limits meters; the calibration offset
        # (same units) shifts both.
        offset = joint.get("calibration_offset") or 0.0
        lower, upper = joint["lower_limit"] + offset, joint["upper_limit"] + offset
        if kind == "revolute":
            lower, upper = math.radians(lower), math.radians(upper)
        limit.set("lower", fmt([lower]))
        limit.set("upper", fmt([upper]))
    limit.set("effort", fmt([joint.get("max_force") or 0.0]))
    velocity = robot_usd_exporter.DEFAULT_MAX_VELOCITY["prismatic" if kind == "prismatic" else "revolute"]
    velocity = velocity if kind == "prismatic" else math.radians(velocity)  # deg/s -> rad/s
    limit.set("velocity", fmt([joint.get("max_velocity") or velocity]))

    ET.SubElement(joint_el, "dynamics", damping=fmt([joint.get("damping") or 0.0]),
                  friction=fmt([joint.get("joint_friction") or 0.0]))

    if mimic:
        # Armature/PhysX: q_target = -(gearing * q_reference + offset), offset in degrees.
        reference, gearing, offset = mimic
        ET.SubElement(joint_el, "mimic", joint=reference, multiplier=fmt([-gearing]),
                      offset=fmt([-math.radians(offset)]))
    return name


def convert(package, urdf_path, robot_name):
    scale = METERS_PER_UNIT.get((package.get("rhino_units") or "m").lower(), 1.0)
    urdf_dir = os.path.dirname(os.path.abspath(urdf_path))
    stem = os.path.splitext(os.path.basename(urdf_path))[0]
    meshes_dir = os.path.join(urdf_dir, stem + "_assets", "meshes")
    os.makedirs(meshes_dir, exist_ok=True)

    links = [link for link in package.get("links") or [] if link]
    joints = [joint for joint in package.get("joints") or [] if joint]
    # Names resolve case-insensitively in the plug-in.
    link_names = {link["name"].lower(): link.get("export_name") or link["name"] for link in links}
    joint_names = {j["name"].lower(): j.get("export_name") or j["name"] for j in joints}

    frames = {name: [0.0, 0.0, 0.0] for name in link_names}
    for joint in joints:
        frames[joint["child"].lower()] = joint.get("origin") or [0.0, 0.0, 0.0]

    mimics = {}
    for m in package.get("mimic_joints") or []:
        mimics.setdefault(m["target_joint"].lower(), (
            joint_names[m["reference_joint"].lower()], m.get("gearing", 1.0), m.get("offset", 0.0)))

    robot = ET.Element("robot", name=robot_name)
    triangle_total = 0
    for link in links:
        counts = add_link(robot, link, frames[link["name"].lower()], scale, meshes_dir, urdf_dir)
        triangle_total += counts["visual"] + counts["collision"]
    for joint in joints:
        add_joint(robot, joint, link_names, frames, scale, mimics.get(joint["name"].lower()))

    tree = ET.ElementTree(robot)
    if hasattr(ET, "indent"):  # Python 3.9+
        ET.indent(tree)
    tree.write(urdf_path, encoding="utf-8", xml_declaration=True)

    print("URDF: %s" % urdf_path)
    print("Meshes (STL): %s" % meshes_dir)
    print("Links: %d, joints: %d, mimic joints: %d, triangles: %d, units: %s (x%g to meters)" % (
        len(links), len(joints), len(mimics), triangle_total, package.get("rhino_units") or "m", scale))
    if package.get("sensors"):
        print("Sensors: %d skipped (not represented in core URDF)" % len(package["sensors"]))


def main():
    parser = argparse.ArgumentParser(description="Convert an Armature JSON package to URDF + STL meshes.")
    parser.add_argument("--input-json", required=True)
    parser.add_argument("--output-urdf", required=True)
    parser.add_argument("--robot-name")
    args = parser.parse_args()

    try:
        with open(args.input_json, "r", encoding="utf-8-sig") as f:
            package = json.load(f)
    except (OSError, ValueError) as error:
        print("Cannot read JSON package '%s': %s" % (args.input_json, error), file=sys.stderr)
        return 1

    robot_name = args.robot_name or package.get("robot_name") or "Robot"
    convert(package, args.output_urdf, robot_name)
    return 0


if __name__ == "__main__":
    sys.exit(main())
