"""Writes Armature's robot JSON package as a USDA stage for Isaac Sim.

Standard library only: the stage is written as USDA text, no pxr needed.

Coordinate scheme: the stage is in meters and kilograms (document lengths are
scaled by `rhino_units`). Every link is an Xform directly under the robot prim,
carrying the link's `transform` (identity when the link has none). The JSON's
mesh vertices and center of mass are in that link frame (the world frame when
there is no transform), so mesh points are written as given, only scaled.
Joint origins/axes, sensor and named-frame planes are in world coordinates and
are expressed in the link (body) frames here.

Matrices follow USD's row-vector convention: rows 0-2 are the frame's X, Y and
Z axes, row 3 its origin, as RobotLink.PlaneToMatrix already writes them.
"""

import json
import math
import re

UNIT_SCALE = {"m": 1.0, "mm": 0.001, "cm": 0.01, "in": 0.0254, "ft": 0.3048}

# Link Enhanced's collision fidelity -> UsdPhysics mesh approximation.
APPROXIMATIONS = {
    "bounding_box": "boundingCube",
    "bounding_sphere": "boundingSphere",
    "convex_hull": "convexHull",
    "convex_decomposition": "convexDecomposition",
    "mesh_simplification": "meshSimplification",
    "mesh": "none",
    "none": "none",
}

DEFAULT_MAX_VELOCITY = {"revolute": 100.0, "prismatic": 1.0}  # deg/s, m/s
UNBOUNDED_LIMIT = 1e6  # joint limits this large (deg or m) stand for no limit
DRAG_DAMPING = 0.05  # inert drag drive on passive joints without a damping value
IDENTITY = [[1.0, 0.0, 0.0, 0.0], [0.0, 1.0, 0.0, 0.0], [0.0, 0.0, 1.0, 0.0], [0.0, 0.0, 0.0, 1.0]]


# ---------------------------------------------------------------- formatting

def num(value):
    text = format(float(value), ".9g")
    return "0" if text == "-0" else text


def tup(values):
    return "(" + ", ".join(num(v) for v in values) + ")"


def quote(text):
    return json.dumps(str(text), ensure_ascii=False)


def matrix_text(m):
    return "( " + ", ".join(tup(row) for row in m) + " )"


def prim_name(text, fallback, used):
    """A valid, unique prim identifier: letters, digits, underscore."""
    name = re.sub(r"[^A-Za-z0-9_]", "_", str(text or "").strip()) or fallback
    if name[0].isdigit():
        name = "_" + name
    candidate, n = name, 2
    while candidate.lower() in used:
        candidate, n = "%s_%d" % (name, n), n + 1
    used.add(candidate.lower())
    return candidate


class Usda:
    """Collects USDA lines with indentation."""

    def __init__(self):
        self.lines = []
        self.depth = 0

    def add(self, text):
        self.lines.extend("    " * self.depth + line for line in text.split("\n"))

    def begin(self, kind, name, schemas=(), meta=()):
        items = list(meta)
        if schemas:
            items.insert(0, "prepend apiSchemas = [%s]" % ", ".join(quote(s) for s in schemas))
        self.add('def %s "%s"%s' % (kind, name, " (" if items else ""))
        if items:
            self.depth += 1
            for item in items:
                self.add(item)
            self.depth -= 1
            self.add(")")
        self.add("{")
        self.depth += 1

    def end(self):
        self.depth -= 1
        self.add("}")


def write_transform(usda, matrix):
    usda.add("matrix4d xformOp:transform = %s" % matrix_text(matrix))
    usda.add('uniform token[] xformOpOrder = ["xformOp:transform"]')


def custom_data(entries):
    """customData metadata from {key: dict}, skipping empty dictionaries."""
    lines = []
    for key, values in entries.items():
        if not values:
            continue
        lines.append("    dictionary %s = {" % key)
        for k, v in values.items():
            if isinstance(v, bool):
                lines.append("        bool %s = %d" % (k, v))
            elif isinstance(v, (int, float)):
                lines.append("        double %s = %s" % (k, num(v)))
            elif v is not None:
                lines.append("        string %s = %s" % (k, quote(v)))
        lines.append("    }")
    return ["customData = {\n" + "\n".join(lines) + "\n}"] if lines else []


# ---------------------------------------------------------------- math

def normalize(v):
    length = math.sqrt(sum(c * c for c in v))
    return [c / length for c in v] if length > 1e-12 else None


def cross(a, b):
    return [a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0]]


def frame_matrix(rotation_rows, origin):
    m = [list(r) + [0.0] for r in rotation_rows] + [list(origin) + [1.0]]
    return [[float(c) for c in row] for row in m]


def multiply(a, b):
    return [[sum(a[i][k] * b[k][j] for k in range(4)) for j in range(4)] for i in range(4)]


def rigid_inverse(m):
    rot_t = [[m[j][i] for j in range(3)] for i in range(3)]
    t = [-sum(m[3][k] * rot_t[k][j] for k in range(3)) for j in range(3)]
    return frame_matrix(rot_t, t)


def plane_matrix(rotation9, position, scale):
    r = rotation9 if rotation9 and len(rotation9) == 9 else [1, 0, 0, 0, 1, 0, 0, 0, 1]
    p = position or [0, 0, 0]
    return frame_matrix([r[0:3], r[3:6], r[6:9]], [c * scale for c in p])


def quat(rows):
    """Quaternion (w, x, y, z) of a rotation whose rows are the frame's axes."""
    def r(i, j):  # column-vector rotation matrix entry
        return rows[j][i]
    trace = r(0, 0) + r(1, 1) + r(2, 2)
    if trace > 0:
        s = math.sqrt(trace + 1.0) * 2
        q = (s / 4, (r(2, 1) - r(1, 2)) / s, (r(0, 2) - r(2, 0)) / s, (r(1, 0) - r(0, 1)) / s)
    elif r(0, 0) > r(1, 1) and r(0, 0) > r(2, 2):
        s = math.sqrt(1.0 + r(0, 0) - r(1, 1) - r(2, 2)) * 2
        q = ((r(2, 1) - r(1, 2)) / s, s / 4, (r(0, 1) + r(1, 0)) / s, (r(0, 2) + r(2, 0)) / s)
    elif r(1, 1) > r(2, 2):
        s = math.sqrt(1.0 + r(1, 1) - r(0, 0) - r(2, 2)) * 2
        q = ((r(0, 2) - r(2, 0)) / s, (r(0, 1) + r(1, 0)) / s, s / 4, (r(1, 2) + r(2, 1)) / s)
    else:
        s = math.sqrt(1.0 + r(2, 2) - r(0, 0) - r(1, 1)) * 2
        q = ((r(1, 0) - r(0, 1)) / s, (r(0, 2) + r(2, 0)) / s, (r(1, 2) + r(2, 1)) / s, s / 4)
    return q if q[0] >= 0 else tuple(-c for c in q)


def principal_inertia(t):
    """Diagonal and principal axes (rows) of a symmetric 3x3 tensor, by Jacobi rotations."""
    a = [list(row) for row in t]
    v = [[1.0, 0.0, 0.0], [0.0, 1.0, 0.0], [0.0, 0.0, 1.0]]
    for _ in range(50):
        if abs(a[0][1]) + abs(a[0][2]) + abs(a[1][2]) <= 1e-14 * (abs(a[0][0]) + abs(a[1][1]) + abs(a[2][2])):
            break
        for p, q in ((0, 1), (0, 2), (1, 2)):
            if a[p][q] == 0:
                continue
            theta = (a[q][q] - a[p][p]) / (2 * a[p][q])
            t_ = (1.0 if theta >= 0 else -1.0) / (abs(theta) + math.sqrt(theta * theta + 1))
            c = 1 / math.sqrt(t_ * t_ + 1)
            s = t_ * c
            for m in (a, v):
                for k in range(3):
                    m[k][p], m[k][q] = c * m[k][p] - s * m[k][q], s * m[k][p] + c * m[k][q]
            for k in range(3):
                a[p][k], a[q][k] = c * a[p][k] - s * a[q][k], s * a[p][k] + c * a[q][k]
    axes = [[v[0][i], v[1][i], v[2][i]] for i in range(3)]
    if sum(x * y for x, y in zip(cross(axes[0], axes[1]), axes[2])) < 0:
        axes[2] = [-c for c in axes[2]]
    return [a[0][0], a[1][1], a[2][2]], axes


# ---------------------------------------------------------------- prims

def bounds(points):
    """Lowest and highest corner of the points' axis-aligned box."""
    return [min(p[i] for p in points) for i in range(3)], [max(p[i] for p in points) for i in range(3)]


def write_mesh(usda, name, mesh, scale, schemas=(), extra=()):
    points = [[c * scale for c in v[:3]] for v in mesh.get("vertices") or []]
    indices = []
    for face in mesh.get("faces") or []:
        for i in range(1, len(face) - 1):  # fan-triangulate anything above a triangle
            indices += [face[0], face[i], face[i + 1]]
    usda.begin("Mesh", name, schemas)
    if points:
        usda.add("float3[] extent = [%s, %s]" % tuple(tup(corner) for corner in bounds(points)))
    usda.add("int[] faceVertexCounts = [%s]" % ", ".join(["3"] * (len(indices) // 3)))
    usda.add("int[] faceVertexIndices = [%s]" % ", ".join(str(int(i)) for i in indices))
    usda.add("point3f[] points = [%s]" % ", ".join(tup(p) for p in points))
    usda.add('uniform token subdivisionScheme = "none"')
    for line in extra:
        usda.add(line)
    usda.end()


def box_inertia(mass, mesh):
    """Centre and diagonal inertia of a solid box of this mass filling the mesh's bounds (mesh units)."""
    low, high = bounds(mesh.get("vertices") or [[0.0, 0.0, 0.0]])
    a, b, c = [high[i] - low[i] for i in range(3)]
    centre = [(low[i] + high[i]) / 2.0 for i in range(3)]
    return centre, [mass * (b * b + c * c) / 12.0, mass * (a * a + c * c) / 12.0, mass * (a * a + b * b) / 12.0]


def write_mass(usda, link, scale):
    mass = float(link.get("mass") or 0.0)
    # A mass computed from density * volume saw the volume in document units.
    derived = not link.get("mass_is_explicit") and link.get("material_properties") is not None
    mass_scale = scale ** 3 if derived else 1.0
    if mass > 0:
        usda.add("float physics:mass = %s" % num(mass * mass_scale))
    com = link.get("center_of_mass")
    full, diagonal = link.get("inertia_full"), link.get("diagonal_inertia")
    if not full and not diagonal:  # no mesh inertia (open mesh): a solid box filling the collision mesh's bounds
        box_centre, diagonal = box_inertia(mass * mass_scale, link.get("collision_mesh") or {})
        com = com or box_centre
    if com:
        usda.add("point3f physics:centerOfMass = %s" % tup(c * scale for c in com))
    if full and len(full) == 6:
        ixx, iyy, izz, ixy, ixz, iyz = [c * mass_scale * scale * scale for c in full]
        moments, axes = principal_inertia([[ixx, ixy, ixz], [ixy, iyy, iyz], [ixz, iyz, izz]])
        usda.add("float3 physics:diagonalInertia = %s" % tup(moments))
        usda.add("quatf physics:principalAxes = %s" % tup(quat(axes)))
    elif diagonal and len(diagonal) == 3:  # typed in kg * unit^2
        usda.add("float3 physics:diagonalInertia = %s" % tup(c * scale * scale for c in diagonal))


def write_link(usda, ctx, link):
    key, scale = link["name"].lower(), ctx["scale"]
    static = bool(link.get("static"))
    filtered = ctx["filters"].get(key, [])
    schemas = [] if static else ["PhysicsRigidBodyAPI", "PhysicsMassAPI", "PhysxRigidBodyAPI"]
    if filtered:
        schemas.append("PhysicsFilteredPairsAPI")
    usda.begin("Xform", ctx["link_path"][key].rsplit("/", 1)[1], schemas)
    write_transform(usda, ctx["link_matrix"][key])
    if not static:
        write_mass(usda, link, scale)
        if link.get("angular_damping"):
            usda.add("float physxRigidBody:angularDamping = %s" % num(link["angular_damping"]))
    if filtered:
        usda.add("rel physics:filteredPairs = [%s]" % ", ".join("<%s>" % ctx["bodies"][other] for other in filtered))

    write_mesh(usda, "visual", link.get("visual_mesh") or {}, scale, ["MaterialBindingAPI"],
               ["rel material:binding = <%s>" % ctx["looks"][key]])

    fidelity = (link.get("collision_fidelity") or "auto").lower()
    approximation = APPROXIMATIONS.get(fidelity, "none" if static else "convexHull")
    extra = ['uniform token purpose = "guide"', 'uniform token physics:approximation = "%s"' % approximation]
    schemas = ["PhysicsCollisionAPI", "PhysicsMeshCollisionAPI"]
    physics_material = ctx["physics_materials"].get(key)
    if physics_material:
        schemas.append("MaterialBindingAPI")
        extra.append('rel material:binding:physics = <%s> (\n    bindMaterialAs = "strongerThanDescendants"\n)' % physics_material)
    write_mesh(usda, "collision", link.get("collision_mesh") or {}, scale, schemas, extra)

    used = {"visual", "collision"}
    for sensor in ctx["sensors"].get(key, []):
        write_sensor(usda, ctx, sensor, key, used)
    for frame in ctx["frames"].get(key, []):
        world = plane_matrix(frame.get("rotation_matrix"), frame.get("position"), scale)
        usda.begin("Xform", prim_name(frame.get("name"), "frame", used))
        write_transform(usda, multiply(world, rigid_inverse(ctx["link_matrix"][key])))
        if frame.get("role"):
            usda.add("custom string frame:role = %s" % quote(frame["role"]))
        usda.end()
    usda.end()


def write_sensor(usda, ctx, sensor, link_key, used):
    transform = sensor.get("transform") or {}
    world = plane_matrix(transform.get("rotation_matrix"), transform.get("position"), ctx["scale"])
    kind = sensor.get("sensor_type") or "sensor"
    is_camera = kind.startswith("camera")
    if is_camera and (sensor.get("camera_forward") or "+z") == "+z":
        # Sensor frame looks along +Z with image-up -Y; a USD camera looks along -Z with +Y up.
        world = [world[0], [-c for c in world[1]], [-c for c in world[2]], world[3]]
    name = prim_name(sensor.get("export_name") or sensor.get("name"), "sensor", used)
    usda.begin("Camera" if is_camera else "Xform", name)
    write_transform(usda, multiply(world, rigid_inverse(ctx["link_matrix"][link_key])))
    fov, max_range = sensor.get("fov"), sensor.get("max_range")
    resolution = sensor.get("resolution") or []
    if is_camera:
        aperture = 20.955
        if fov:
            usda.add("float focalLength = %s" % num(aperture / (2 * math.tan(math.radians(fov) / 2))))
        usda.add("float horizontalAperture = %s" % num(aperture))
        if len(resolution) == 2 and resolution[0] > 0:
            usda.add("float verticalAperture = %s" % num(aperture * resolution[1] / resolution[0]))
        if max_range:
            usda.add("float2 clippingRange = (0.01, %s)" % num(max_range))
    usda.add("custom string sensor:type = %s" % quote(kind))
    for key, value in (("frequency", sensor.get("frequency")), ("fov", fov), ("maxRange", max_range)):
        if value is not None:
            usda.add("custom float sensor:%s = %s" % (key, num(value)))
    if len(resolution) == 2:
        usda.add("custom int2 sensor:resolution = (%d, %d)" % tuple(resolution))
    usda.end()


def write_joint(usda, ctx, joint):
    kind = joint.get("joint_type") or "fixed"
    angular = kind == "revolute"
    axis_ns = "angular" if angular else "linear"
    mimic = ctx["mimics"].get(joint["name"].lower())
    has_motor = joint.get("motor") is not None

    schemas = []
    if kind != "fixed":
        schemas = ["PhysxJointAPI", "PhysicsJointStateAPI:" + axis_ns]
        if has_motor or not mimic:
            schemas.insert(0, "PhysicsDriveAPI:" + axis_ns)
        if mimic:
            schemas.append("PhysxMimicJointAPI:rotX")
    meta = custom_data({"transmission": joint.get("transmission"), "drive_safety": joint.get("drive_safety")})
    usda.begin("Physics%sJoint" % kind.capitalize(), ctx["joint_path"][joint["name"].lower()].rsplit("/", 1)[1], schemas, meta)

    # Joint frame: origin at the joint, X along the joint axis, in each body's frame.
    x = normalize(joint.get("axis") or [0, 0, 1]) or [0.0, 0.0, 1.0]
    helper = [0.0, 0.0, 1.0] if abs(x[2]) < 0.9 else [1.0, 0.0, 0.0]
    y = normalize(cross(helper, x))
    world = frame_matrix([x, y, cross(x, y)], [c * ctx["scale"] for c in (joint.get("origin") or [0, 0, 0])])
    for index, link in enumerate((joint["parent"].lower(), joint["child"].lower())):
        local = multiply(world, rigid_inverse(ctx["link_matrix"][link]))
        usda.add("rel physics:body%d = <%s>" % (index, ctx["link_path"][link]))
        usda.add("point3f physics:localPos%d = %s" % (index, tup(local[3][:3])))
        usda.add("quatf physics:localRot%d = %s" % (index, tup(quat(local))))
    if kind == "fixed":
        usda.end()
        return
    usda.add('uniform token physics:axis = "X"')

    offset = joint.get("calibration_offset") or 0.0
    if "lower_limit" in joint and "upper_limit" in joint:
        for key in ("lower", "upper"):
            value = joint[key + "_limit"] + offset
            usda.add("float physics:%sLimit = %s" % (key, num(value if abs(value) < UNBOUNDED_LIMIT else math.copysign(math.inf, value))))

    # Revolute drive gains are per radian in the plug-in, per degree in USD.
    gain = math.pi / 180 if angular else 1.0
    home = joint.get("home_position")
    target = home + offset if home is not None else (joint.get("pose") or 0.0)
    prefix = "drive:%s:physics:" % axis_ns
    if has_motor:
        position_motor = (joint["motor"].get("motor_type") or "position") == "position"
        stiffness = (joint.get("stiffness") or 0.0) if position_motor else 0.0
        usda.add('uniform token %stype = "force"' % prefix)
        usda.add("float %sstiffness = %s" % (prefix, num(stiffness * gain)))
        usda.add("float %sdamping = %s" % (prefix, num((joint.get("damping") or 0.0) * gain)))
        if (joint.get("max_force") or 0) > 0:
            usda.add("float %smaxForce = %s" % (prefix, num(joint["max_force"])))
        usda.add("float %stargetPosition = %s" % (prefix, num(target)))
        usda.add("float %stargetVelocity = 0" % prefix)
    elif not mimic:  # passive joint: an inert drag drive that only resists motion
        usda.add('uniform token %stype = "force"' % prefix)
        usda.add("float %sstiffness = 0" % prefix)
        usda.add("float %sdamping = %s" % (prefix, num((joint.get("damping") or DRAG_DAMPING) * gain)))
        usda.add("float %stargetVelocity = 0" % prefix)

    max_velocity = joint.get("max_velocity")
    if max_velocity:
        max_velocity = math.degrees(max_velocity) if angular else max_velocity  # rad/s -> deg/s
    usda.add("float physxJoint:maxJointVelocity = %s" % num(max_velocity or DEFAULT_MAX_VELOCITY[kind]))
    if joint.get("joint_friction"):
        usda.add("float physxJoint:jointFriction = %s" % num(joint["joint_friction"]))
    usda.add("float state:%s:physics:position = %s" % (axis_ns, num(joint.get("pose") or 0.0)))
    usda.add("float state:%s:physics:velocity = 0" % axis_ns)

    if mimic:
        reference = ctx["joint_path"].get((mimic.get("reference_joint") or "").lower())
        if reference:
            usda.add("rel physxMimicJoint:rotX:referenceJoint = <%s>" % reference)
        usda.add('uniform token physxMimicJoint:rotX:referenceJointAxis = "rotX"')
        usda.add("float physxMimicJoint:rotX:gearing = %s" % num(mimic.get("gearing", 1.0)))
        # The plug-in takes the offset in degrees; PhysX mimic offsets are in radians.
        usda.add("float physxMimicJoint:rotX:offset = %s" % num(math.radians(mimic.get("offset") or 0.0)))
    usda.end()


def write_materials(usda, root, links, physics_settings):
    looks, physics = {}, {}
    usda.begin("Scope", "Looks")
    used, by_values = set(), {}
    for link in links:
        vm = link.get("visual_material") or {}
        color = (vm.get("color") or [0.5, 0.5, 0.5])[:3]
        values = (vm.get("name"), tuple(color), vm.get("metallic", 0.0), vm.get("roughness", 0.5), vm.get("opacity", 1.0))
        if values not in by_values:
            name = prim_name(vm.get("name") or "default", "material", used)
            path = "%s/Looks/%s" % (root, name)
            usda.begin("Material", name)
            usda.add("token outputs:surface.connect = <%s/PreviewSurface.outputs:surface>" % path)
            usda.begin("Shader", "PreviewSurface")
            usda.add('uniform token info:id = "UsdPreviewSurface"')
            usda.add("color3f inputs:diffuseColor = %s" % tup(color))
            for key, value in zip(("metallic", "roughness", "opacity"), values[2:]):
                usda.add("float inputs:%s = %s" % (key, num(value)))
            usda.add("token outputs:surface")
            usda.end()
            usda.end()
            by_values[values] = path
        looks[link["name"].lower()] = by_values[values]
    usda.end()

    cap = physics_settings.get("restitution_cap", 1.0)
    with_materials = [link for link in links if link.get("material_properties")]
    if with_materials:
        usda.begin("Scope", "PhysicsMaterials")
        used = set()
        for link in with_materials:
            props = link["material_properties"]
            name = prim_name(link["name"] + "_physics", "physics_material", used)
            usda.begin("Material", name, ["PhysicsMaterialAPI"])
            usda.add("float physics:staticFriction = %s" % num(props.get("static_friction", props.get("friction", 0.5))))
            usda.add("float physics:dynamicFriction = %s" % num(props.get("dynamic_friction", props.get("friction", 0.5))))
            usda.add("float physics:restitution = %s" % num(min(props.get("restitution", 0.0), cap)))
            usda.end()
            physics[link["name"].lower()] = "%s/PhysicsMaterials/%s" % (root, name)
        usda.end()
    return looks, physics


def export_usd(package, usd_path, robot_name=None):
    """Writes the package as USDA text to usd_path; returns a one-line summary."""
    robot = prim_name(robot_name or package.get("robot_name"), "Robot", set())
    root = "/" + robot
    scale = UNIT_SCALE.get((package.get("rhino_units") or "m").lower(), 1.0)
    settings = package.get("physics_settings") or {}
    links = [link for link in package.get("links") or [] if link and link.get("name")]
    joints = [joint for joint in package.get("joints") or [] if joint and joint.get("name")]

    # Links and joints are looked up by name, case-insensitively as the plug-in does.
    ctx = {"scale": scale, "link_path": {}, "link_matrix": {}, "joint_path": {}}
    used = {"looks", "physicsmaterials", "joints", "physicsscene"}
    for link in links:
        key, m = link["name"].lower(), link.get("transform")
        ctx["link_path"][key] = "%s/%s" % (root, prim_name(link.get("export_name") or link["name"], "link", used))
        ctx["link_matrix"][key] = IDENTITY if not m or len(m) != 16 else \
            [m[0:4], m[4:8], m[8:12], [m[12] * scale, m[13] * scale, m[14] * scale, m[15]]]
    used = set()
    for joint in joints:
        name = prim_name(joint.get("export_name") or joint["name"], "joint", used)
        ctx["joint_path"][joint["name"].lower()] = "%s/joints/%s" % (root, name)
    ctx["mimics"] = {(m.get("target_joint") or "").lower(): m for m in package.get("mimic_joints") or []}
    ctx["filters"], ctx["sensors"], ctx["frames"] = {}, {}, {}
    # Filtered pairs sit on a rigid body; a static link takes part through its collider.
    static = {link["name"].lower() for link in links if link.get("static")}
    ctx["bodies"] = {key: path + "/collision" if key in static else path for key, path in ctx["link_path"].items()}
    for first, second in (package.get("collision_filter") or {}).get("pairs") or []:
        first, second = (second, first) if first.lower() in static else (first, second)
        ctx["filters"].setdefault(first.lower(), []).append(second.lower())
    for sensor in package.get("sensors") or []:
        ctx["sensors"].setdefault((sensor.get("parent_link") or "").lower(), []).append(sensor)
    for frame in package.get("named_frames") or []:
        ctx["frames"].setdefault((frame.get("parent_link") or "").lower(), []).append(frame)

    usda = Usda()
    usda.add("#usda 1.0")
    usda.add("(")
    usda.add('    defaultPrim = "%s"' % robot)
    usda.add("    doc = %s" % quote("Robot '%s' exported by Armature" % (package.get("robot_name") or robot)))
    usda.add("    kilogramsPerUnit = 1")
    usda.add("    metersPerUnit = 1")
    usda.add('    upAxis = "Z"')
    usda.add(")")
    usda.add("")

    meta = ['kind = "component"']
    if package.get("simready_profile"):
        meta += custom_data({"SimReady_Metadata": {"profile": package["simready_profile"]}})
    usda.begin("Xform", robot, ["PhysicsArticulationRootAPI", "PhysxArticulationAPI", "IsaacRobotAPI"], meta)
    if package.get("robot_type"):
        usda.add("custom string isaac:robotType = %s" % quote(package["robot_type"]))
    usda.add("int physxArticulation:solverPositionIterationCount = %d" % settings.get("solver_position_iteration_count", 16))
    usda.add("rel isaac:physics:robotLinks = [%s]" % ", ".join("<%s>" % p for p in ctx["link_path"].values()))
    usda.add("rel isaac:physics:robotJoints = [%s]" % ", ".join("<%s>" % p for p in ctx["joint_path"].values()))

    usda.begin("PhysicsScene", "PhysicsScene", ["PhysxSceneAPI"])
    usda.add("vector3f physics:gravityDirection = (0, 0, -1)")
    usda.add("float physics:gravityMagnitude = 9.81")
    usda.add("uint physxScene:timeStepsPerSecond = %d" % settings.get("time_steps_per_second", 120))
    usda.end()

    ctx["looks"], ctx["physics_materials"] = write_materials(usda, root, links, settings)
    for link in links:
        write_link(usda, ctx, link)
    usda.begin("Scope", "joints")
    for joint in joints:
        write_joint(usda, ctx, joint)
    usda.end()
    usda.end()

    with open(usd_path, "w", encoding="utf-8", newline="\n") as handle:
        handle.write("\n".join(usda.lines) + "\n")
    return "Wrote %s: %d links, %d joints, %d sensors, units %s (x%g)" % (
        usd_path, len(links), len(joints), len(package.get("sensors") or []), package.get("rhino_units") or "m", scale)
