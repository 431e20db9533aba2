using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Represents a mesh with vertices and faces for USD export.
    /// </summary>
    public class MeshData
    {
        /// <summary>
        /// List of vertices (x, y, z).
        /// </summary>
        public List<double[]> Vertices { get; set; } = new List<double[]>();
        
        /// <summary>
        /// List of faces (triangle indices). Each face contains 3 vertex indices.
        /// </summary>
        public List<int[]> Faces { get; set; } = new List<int[]>();
        
        /// <summary>
        /// Create empty MeshData.
        /// </summary>
        public MeshData()
        {
        }

        /// <summary>
        /// Create MeshData from a Rhino Mesh.
        /// </summary>
        public MeshData(Mesh rhinoMesh)
        {
            // A null mesh leaves both lists empty (not null), so VertexCount and FaceCount report
            // 0.
            if (rhinoMesh == null) return;
            
            // Extract vertices
            for (int i = 0; i < rhinoMesh.Vertices.Count; i++)
            {
                var v = rhinoMesh.Vertices[i];
                // Vertices are appended in Rhino's index order, so the face indices copied below
                // stay valid against this list.
                Vertices.Add(new double[] { v.X, v.Y, v.Z });
            }
            
            // Extract faces
            for (int i = 0; i < rhinoMesh.Faces.Count; i++)
            {
                var face = rhinoMesh.Faces[i];
                // Rhino marks a triangle by repeating the third index in D, so only A, B and C are
                // used here.
                if (face.IsTriangle)
                {
                    Faces.Add(new int[] { face.A, face.B, face.C });
                }
                else
                {
                    // Split quad into two triangles
                    Faces.Add(new int[] { face.A, face.B, face.C });
                    // The quad is split along the A–C diagonal, and both triangles keep the A, B,
                    // C, D winding order. For example, two quads and one triangle give FaceCount
                    // 5.
                    Faces.Add(new int[] { face.A, face.C, face.D });
                }
            }
        }
        
        /// <summary>
        /// Number of vertices in this mesh.
        /// </summary>
        public int VertexCount => Vertices.Count;
        
        /// <summary>
        /// Number of faces (triangles) in this mesh.
        /// </summary>
        public int FaceCount => Faces.Count;
    }

    /// <summary>
    /// Represents physics material properties for USD export.
    /// </summary>
    public class PhysicsMaterial
    {
        /// <summary>
        /// Material name (e.g., "Steel", "Aluminum", "Rubber").
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Density in kg/m³.
        /// </summary>
        public double Density { get; set; }
        
        /// <summary>
        /// Coefficient of friction (0.0 to 1.0). Higher = more friction.
        /// </summary>
        public double Friction { get; set; }
        
        /// <summary>
        /// Coefficient of restitution/bounciness (0.0 to 1.0). 0 = no bounce, 1 = perfect bounce.
        /// </summary>
        public double Restitution { get; set; }
        
        /// <summary>
        /// Optional description.
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// Create an empty physics material.
        /// </summary>
        public PhysicsMaterial()
        {
        }
        
        /// <summary>
        /// Create a physics material with specified properties.
        /// </summary>
        public PhysicsMaterial(string name, double density, double friction, double restitution, string description = "")
        {
            // Overload choice depends on argument count. A fourth number after density is
            // restitution here, but a fifth numeric argument selects the other constructor and
            // turns the fourth into dynamic friction.
            Name = name;
            Density = density;
            Friction = friction;
            StaticFriction = friction;
            // Dynamic friction is fixed at 80% of the given value. For example, friction 0.5 gives
            // static 0.5 and dynamic 0.4.
            DynamicFriction = friction * 0.8; // Typically dynamic friction is slightly less than static
            Restitution = restitution;
            Description = description;
        }
        
        /// <summary>
        /// Static friction coefficient (friction to start sliding).
        /// </summary>
        public double StaticFriction { get; set; }
        
        /// <summary>
        /// Dynamic friction coefficient (friction during sliding).
        /// </summary>
        public double DynamicFriction { get; set; }
        
        /// <summary>
        /// Create a physics material with separate static and dynamic friction.
        /// </summary>
        public PhysicsMaterial(string name, double density, double staticFriction, double dynamicFriction, double restitution, string description = "")
        {
            Name = name;
            Density = density;
            StaticFriction = staticFriction;
            // The clamp keeps dynamic friction from exceeding static. For example, static 0.3 with
            // dynamic 0.5 stores dynamic 0.3.
            DynamicFriction = Math.Min(dynamicFriction, staticFriction); // Dynamic should be <= static
            // Friction always mirrors static friction here, so code that reads only Friction sees
            // the static value.
            Friction = staticFriction; // For MaterialProperties compatibility
            Restitution = restitution;
            Description = description;
        }
        
        public override string ToString()
        {
            // Density is rounded to whole units for display only; the stored value is unchanged.
            return $"Material: {Name} (ρ={Density:F0} kg/m³)";
        }
    }
    
    /// <summary>
    /// Visual appearance material properties (color, roughness).
    /// </summary>
    public class VisualMaterial
    {
        /// <summary>
        /// Material name (e.g., "AluminumAnodized", "PLA_Orange").
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// RGB color values (0.0 to 1.0).
        /// </summary>
        public double[] Color { get; set; } = new double[] { 0.5, 0.5, 0.5 };
        
        /// <summary>
        /// Surface roughness (0.0 to 1.0).
        /// </summary>
        public double Roughness { get; set; } = 0.5;
        
        /// <summary>
        /// Metallic property (0.0 = dielectric, 1.0 = metal).
        /// </summary>
        public double Metallic { get; set; }
        
        /// <summary>
        /// Opacity/transparency (0.0 = fully transparent, 1.0 = fully opaque).
        /// </summary>
        public double Opacity { get; set; } = 1.0;
        
        public VisualMaterial()
        {
        }
        
        public VisualMaterial(string name, double r, double g, double b)
        {
            Name = name;
            // Components are stored as given; nothing here clamps them to 0..1.
            Color = new double[] { r, g, b };
        }
        
        public override string ToString()
        {
            // Color must hold at least three elements, or this throws.
            return $"Visual: {Name} RGB({Color[0]:F2}, {Color[1]:F2}, {Color[2]:F2})";
        }
    }
    
    /// <summary>
    /// Surface dynamics properties for contact determination in USD.
    /// </summary>
    public class MaterialProperties
    {
        /// <summary>
        /// Friction coefficient (0.0 to 1.0).
        /// </summary>
        public double Friction { get; set; }
        
        /// <summary>
        /// Static friction coefficient (coefficient of friction to start sliding).
        /// </summary>
        public double StaticFriction { get; set; }
        
        /// <summary>
        /// Dynamic friction coefficient (coefficient of friction during sliding).
        /// </summary>
        public double DynamicFriction { get; set; }
        
        /// <summary>
        /// Restitution/bounciness (0.0 to 1.0).
        /// </summary>
        public double Restitution { get; set; }
        
        public MaterialProperties()
        {
        }
        
        public MaterialProperties(double friction, double restitution)
        {
            Friction = friction;
            StaticFriction = friction;
            // Same 80% rule as PhysicsMaterial. For example, friction 0.6 gives dynamic 0.48.
            DynamicFriction = friction * 0.8;
            Restitution = restitution;
        }
        
        public MaterialProperties(double staticFriction, double dynamicFriction, double restitution)
        {
            StaticFriction = staticFriction;
            // Same clamp as PhysicsMaterial, so dynamic friction never ends up above static.
            DynamicFriction = Math.Min(dynamicFriction, staticFriction);
            Friction = staticFriction;
            Restitution = restitution;
        }
    }

    /// <summary>
    /// Represents a robot link (rigid body) with mesh and transform information.
    /// </summary>
    public class RobotLink
    {
        /// <summary>
        /// Name of the link (e.g., "Base", "Arm1", "Finger_Left").
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Visual mesh geometry (higher detail for rendering).
        /// </summary>
        public MeshData VisualMesh { get; set; }
        
        /// <summary>
        /// Collision mesh geometry (lower detail for physics collision detection).
        /// </summary>
        public MeshData CollisionMesh { get; set; }
        
        /// <summary>
        /// Original Rhino Mesh for visual geometry (used for mesh manipulation).
        /// </summary>
        public Mesh VisualMeshRhino { get; set; }
        
        /// <summary>
        /// Original Rhino Mesh for collision geometry.
        /// </summary>
        public Mesh CollisionMeshRhino { get; set; }
        
        /// <summary>
        /// Mass in kilograms.
        /// </summary>
        public double Mass { get; set; } = 1.0;
        
        /// <summary>
        /// Volume (for inertia calculation).
        /// </summary>
        public double Volume { get; set; }
        
        /// <summary>
        /// Local transform matrix (4x4) defining link position/orientation.
        /// Stored as 16-element array (row-major order).
        /// </summary>
        public double[] Transform { get; set; }
        
        /// <summary>
        /// Parent link name (for joint relationships). Empty for base link.
        /// </summary>
        public string Parent { get; set; }

        /// <summary>
        /// True if Mass was supplied as an explicit kg value
        /// (as opposed to being derived from Density * Volume).
        /// </summary>
        public bool MassIsExplicit { get; set; }

        /// <summary>
        /// CoM position in the link's own frame.
        /// </summary>
        public double[] CenterOfMass { get; set; }

        /// <summary>
        /// Principal moments of inertia about the CoM (kg·m²): Ixx, Iyy, Izz.
        /// </summary>
        public double[] DiagonalInertia { get; set; }

        /// <summary>
        /// Full 6-element CoM-frame inertia tensor in URDF order:
        /// [Ixx, Iyy, Izz, Ixy, Ixz, Iyz].
        /// </summary>
        public double[] InertiaFull { get; set; }
        
        /// <summary>
        /// True if this link is static (non-movable base).
        /// </summary>
        public bool IsStatic { get; set; }

        /// <summary>
        /// Collision approximation fidelity for this link, e.g.
        /// "mesh", "sphereFill", "convexHull" or "convexDecomposition".
        /// </summary>
        public string CollisionFidelity { get; set; }

        /// <summary>
        /// Velocity-proportional damping coefficient in N·m·s/rad.
        /// Applied to bearings/hinges to model mechanical drag.
        /// Default 0.0 (no damping).
        /// </summary>
        public double AngularDamping { get; set; }
        
        /// <summary>
        /// Physics/surface dynamics properties (friction, restitution).
        /// </summary>
        public MaterialProperties MaterialProperties { get; set; }
        
        /// <summary>
        /// Visual appearance material (color, roughness).
        /// </summary>
        public VisualMaterial VisualMaterial { get; set; }
        
        /// <summary>
        /// Create an empty robot link.
        /// </summary>
        public RobotLink()
        {
        }
        
        /// <summary>
        /// Create a robot link with name only.
        /// </summary>
        public RobotLink(string name)
        {
            Name = name;
        }
        
        /// <summary>
        /// Convert a Rhino Plane to a 4x4 transform matrix (row-major, 16 elements).
        /// </summary>
        public static double[] PlaneToMatrix(Plane plane)
        {
            // Axes form the first three rows and the origin the last row, with the translation in
            // row 4. Any reader of Transform must use the same row-vector layout.
            return new double[]
            {
                plane.XAxis.X, plane.XAxis.Y, plane.XAxis.Z, 0,
                plane.YAxis.X, plane.YAxis.Y, plane.YAxis.Z, 0,
                plane.ZAxis.X, plane.ZAxis.Y, plane.ZAxis.Z, 0,
                plane.Origin.X, plane.Origin.Y, plane.Origin.Z, 1
            };
        }

        /// <summary>
        /// Calculate mesh volume. Closed meshes use Rhino's exact volume;
        /// open meshes fall back to half the bounding-box volume.
        /// </summary>
        public static double CalculateMeshVolume(Mesh mesh)
        {
            if (mesh == null) return 0.0;
            
            // Approximate volume using bounding box if mesh is not closed
            if (!mesh.IsClosed)
            {
                BoundingBox bbox = mesh.GetBoundingBox(true);
                Vector3d diagonal = bbox.Diagonal;
                // This fallback runs for any open mesh, however little of the box it fills. For
                // example, a 0.1 × 0.2 × 0.3 box gives 0.003.
                return Math.Abs(diagonal.X * diagonal.Y * diagonal.Z) * 0.5; // Conservative estimate
            }
            
            VolumeMassProperties vmp = VolumeMassProperties.Compute(mesh);
            if (vmp != null)
            {
                return Math.Abs(vmp.Volume);
            }
            
            // A closed mesh whose mass properties cannot be computed reports 0, the same as a null
            // mesh.
            return 0.0;
        }

        /// <summary>
        /// Compute the volume, centroid, and full 6-element inertia tensor
        /// (CoM frame, URDF-ordered [Ixx, Iyy, Izz, Ixy, Ixz, Iyz]) for a mesh.
        /// The centroid moments from Rhino are scaled by mass / volume, and the
        /// product moments are negated to give the tensor's off-diagonal entries.
        /// </summary>
        /// <param name="mesh">Closed triangulated Rhino mesh (or null).</param>
        /// <param name="mass">Mass of the link.</param>
        /// <param name="volume">Output mesh volume.</param>
        /// <param name="centroid">Output volumetric centroid.</param>
        /// <param name="inertiaFull">
        /// Output 6-element full inertia tensor, URDF order
        /// [Ixx, Iyy, Izz, Ixy, Ixz, Iyz] (CoM frame).
        /// Left null if mesh is null, the mass properties cannot be computed,
        /// or the volume is degenerate.
        /// </param>
        public static void CalculateMeshInertia(
            Mesh mesh,
            double mass,
            out double volume,
            out double[] centroid,
            out double[] inertiaFull)
        {
            // Outputs are reset first, so every early return leaves volume 0 (or the measured
            // value) and null arrays rather than partial data.
            volume = 0.0;
            centroid = null;
            inertiaFull = null;

            if (mesh == null) return;

            VolumeMassProperties vmp;
            // Any exception from Compute counts as a failed computation, like a null result.
            // Unlike CalculateMeshVolume, this path does not check IsClosed first.
            try
            {
                vmp = VolumeMassProperties.Compute(mesh);
            }
            catch
            {
                vmp = null;
            }

            if (vmp == null) return;

            // Abs keeps a mesh with inward-facing normals from producing a negative volume and so
            // a negative scale.
            volume = Math.Abs(vmp.Volume);
            // Below this threshold the scale would blow up, so the method stops here. Volume keeps
            // its tiny value, but centroid and inertiaFull stay null.
            if (volume < 1e-12) return;

            centroid = new double[] {
                vmp.Centroid.X,
                vmp.Centroid.Y,
                vmp.Centroid.Z
            };

            Vector3d I_com_diag = vmp.CentroidCoordinatesMomentsOfInertia;
            Vector3d I_com_prod = vmp.CentroidCoordinatesProductMoments;

            // Rhino's moments come out for unit density, so multiplying by mass / volume (the
            // density) turns them into kg·m² for the given mass. For example, 2 kg over 0.001 m³
            // gives a scale of 2000. A mass of 0 gives an all-zero tensor.
            double scale = mass / volume;
            double Ixx_com = I_com_diag.X * scale;
            double Iyy_com = I_com_diag.Y * scale;
            double Izz_com = I_com_diag.Z * scale;
            // Ixz is taken from Rhino's zx term. The output array lists Ixz before Iyz, so slots 4
            // and 5 follow the URDF order rather than the order computed here.
            double Ixy_com = -I_com_prod.X * scale;
            double Iyz_com = -I_com_prod.Y * scale;
            double Ixz_com = -I_com_prod.Z * scale;
            
            // Rhino's product moments come as (xy, yz, zx); the tensor's
            // off-diagonal entries are their negatives.
            inertiaFull = new double[] {
                Ixx_com,
                Iyy_com,
                Izz_com,
                Ixy_com,
                Ixz_com,
                Iyz_com
            };
        }
        
        public override string ToString()
        {
            return $"Link: {Name} ({Mass:F3} kg)";
        }
    }

    /// <summary>
    /// Defines a validated motor/actuator profile with real physical constraints.
    /// </summary>
    public class MotorConfig
    {
        public string Name { get; set; }
        
        /// <summary>
        /// Type of actuation: Position, Velocity, or Torque.
        /// </summary>
        public MotorType MotorType { get; set; }
        
        /// <summary>
        /// Maximum torque/force in Newton-meters (revolute) or Newtons (prismatic).
        /// </summary>
        public double MaxForce { get; set; }
        
        /// <summary>
        /// Drive stiffness. Used for position drive.
        /// </summary>
        public double Stiffness { get; set; }
        
        /// <summary>
        /// Drive damping.
        /// </summary>
        public double Damping { get; set; }
        
        /// <summary>
        /// Maximum angular velocity in rad/s.
        /// </summary>
        public double MaxVelocity { get; set; }
        
        /// <summary>
        /// Joint friction.
        /// </summary>
        public double JointFriction { get; set; }
        
        /// <summary>
        /// Optional description.
        /// </summary>
        public string Description { get; set; }
        
        public MotorConfig() { }
        
        /// <summary>
        /// Create a motor config with basic properties.
        /// </summary>
        public MotorConfig(string name, MotorType type, double maxForce, double stiffness, double damping, string description = "")
        {
            Name = name;
            MotorType = type;
            MaxForce = maxForce;
            Stiffness = stiffness;
            Damping = damping;
            Description = description;
        }
        
        /// <summary>
        /// Create a motor config with full properties.
        /// </summary>
        public MotorConfig(string name, MotorType type, double maxForce, double stiffness, double damping, double maxVelocity, double jointFriction, string description = "")
        {
            Name = name;
            MotorType = type;
            MaxForce = maxForce;
            Stiffness = stiffness;
            Damping = damping;
            MaxVelocity = maxVelocity;
            JointFriction = jointFriction;
            Description = description;
        }
        
        public override string ToString()
        {
            return $"Drive: {Name} ({MotorType})";
        }
    }
    
    /// <summary>
    /// Predefined motor profiles for common robotic components.
    /// </summary>
    public static class MotorDatabase
    {
        /// <summary>
        /// Get a predefined motor by name.
        /// </summary>
        public static MotorConfig GetMotor(string name)
        {
            string normalized = NormalizeMotorName(name);
            MotorConfig motor;
            // A fresh copy is returned, so callers can edit the motor without changing the shared
            // catalogue entry.
            if (Motors.TryGetValue(normalized, out motor))
            {
                // Return a copy to avoid cross-reference
                return new MotorConfig(motor.Name, motor.MotorType, motor.MaxForce, motor.Stiffness, motor.Damping, motor.MaxVelocity, motor.JointFriction, motor.Description);
            }
            // Unknown names, including those that still fail after normalisation, return null
            // rather than a default motor.
            return null;
        }

        /// <summary>
        /// Canonicalise user/legacy motor names to the real-model catalogue.
        /// Empty names and the aliases position, servo and position_servo
        /// map to Hiwonder LX-225; the name is trimmed and inner spaces become underscores.
        /// </summary>
        public static string NormalizeMotorName(string name)
        {
            // Null, empty or whitespace-only names fall back to the default preset.
            if (string.IsNullOrWhiteSpace(name))
                return "hiwonder_lx225";

            // Only plain spaces become underscores. For example, " Position Servo " becomes
            // "Position_Servo", which the alias table maps. Tabs and hyphens are left as they are.
            string key = name.Trim().Replace(" ", "_");
            string mapped;
            // Alias lookup ignores case, so "SERVO" and "servo" both map.
            if (LegacyMotorAliases.TryGetValue(key, out mapped))
                return mapped;

            return key;
        }

        /// <summary>
        /// All preset motor names in catalogue order.
        /// </summary>
        public static IEnumerable<string> GetMotorNames()
        {
            // Returns the live key collection, so entries added to Motors later also appear here.
            return Motors.Keys;
        }
        
        /// <summary>
        /// Motors matching a given control type.
        /// </summary>
        public static IEnumerable<string> GetMotorNamesByType(MotorType type)
        {
            // The iterator is lazy and filters only when enumerated. Changing Motors during
            // enumeration throws.
            foreach (var kvp in Motors)
            {
                if (kvp.Value.MotorType == type)
                    yield return kvp.Key;
            }
        }

        /// <summary>
        /// Generic drive labels and legacy names -> catalogue preset key.
        /// </summary>
        private static readonly Dictionary<string, string> LegacyMotorAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "position_servo", "hiwonder_lx225" },
            { "servo", "hiwonder_lx225" },
            { "position", "hiwonder_lx225" }
        };

        /// <summary>
        /// Lookups ignore case. Each key should equal the preset's Name, because GetMotor copies
        /// Name from the entry. Constructor arguments are positional: maxForce, stiffness, damping,
        /// maxVelocity, jointFriction, description.
        /// </summary>
        public static Dictionary<string, MotorConfig> Motors = new Dictionary<string, MotorConfig>(StringComparer.OrdinalIgnoreCase)
        {
            {
                "hiwonder_lx225",
                new MotorConfig("hiwonder_lx225", MotorType.Position, 1.8, 60.0, 4.0, 5.0, 0.02,
                    "Hiwonder LX-225 bus servo (~25 kg*cm, JetAuto arm class)")
            },
            {
                "hiwonder_hx35h",
                new MotorConfig("hiwonder_hx35h", MotorType.Position, 2.8, 200.0, 10.0, 4.0, 0.04,
                    "Hiwonder HX-35H heavy-duty (~35 kg*cm)")
            },
            {
                "hiwonder_lx15d",
                new MotorConfig("hiwonder_lx15d", MotorType.Position, 1.1, 35.0, 2.5, 6.0, 0.015,
                    "Hiwonder LX-15D small bus servo (~15 kg*cm)")
            },
            {
                "dynamixel_xl430",
                new MotorConfig("dynamixel_xl430", MotorType.Position, 1.4, 120.0, 5.0, 6.0, 0.015,
                    "Robotis Dynamixel XL430-W250-T (~1.5 N*m, 61 rpm)")
            },
            {
                "dynamixel_xm430",
                new MotorConfig("dynamixel_xm430", MotorType.Position, 3.6, 220.0, 10.0, 4.8, 0.03,
                    "Robotis Dynamixel XM430-W350-T (~4.1 N*m, 46 rpm)")
            },
            {
                "generic_hobby",
                new MotorConfig("generic_hobby", MotorType.Position, 0.9, 30.0, 2.0, 5.5, 0.02,
                    "Generic hobby servo (MG996R-class)")
            },
            {
                "generic_industrial",
                new MotorConfig("generic_industrial", MotorType.Position, 30.0, 1500.0, 60.0, 3.0, 0.1,
                    "Generic industrial harmonic-drive joint")
            },
            {
                "velocity_motor",
                new MotorConfig("velocity_motor", MotorType.Velocity, 5.0, 0.0, 50.0, 8.0, 0.01,
                    "Velocity-control motor (continuous rotation)")
            },
            {
                "torque_motor",
                new MotorConfig("torque_motor", MotorType.Torque, 10.0, 0.0, 1.0, 0.0, 0.02,
                    "Torque-control motor (soft drive, high effort)")
            },
            {
                "passive",
                new MotorConfig("passive", MotorType.Velocity, 0.0, 0.0, 0.05, 0.0, 0.01,
                    "Passive joint - no drive, light damping/friction (Mecanum rollers)")
            }
        };
    }
}
