using System;
using System.Collections.Generic;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>
    /// One model member as ModelReader reads it: its kind, its model id (frame index, negated
    /// shell index, or 0 for architectural parts), its material volume and the boxes that draw it.
    /// </summary>
    public sealed class MemberSolid
    {
        public MemberKind Kind;
        public int SourceId;
        /// <summary>
        /// Real material volume in m³; it may differ from the boxes, which are fitted shapes.
        /// </summary>
        public double Volume;
        public readonly List<BoxSolid> Boxes = new List<BoxSolid>();
    }

    /// <summary>
    /// Oriented box: Ax, Ay, Az are its unit axes and Half the half sizes along them.
    /// </summary>
    public sealed class BoxSolid
    {
        public MemberKind Kind;
        public int SourceId;
        public Vec3 Center;
        public Vec3 Ax, Ay, Az;
        public Vec3 Half;
        /// <summary>
        /// Set for long members (frames, stair runs), which CollapseEngine may cut into pieces
        /// along their longest axis.
        /// </summary>
        public bool SplitAlongLongest;
    }

    /// <summary>
    /// One piece of the building with its standing pose (Start) and its collapsed pose (End).
    /// Rot turns the box axes onto the world; Half is the half size along the box axes.
    /// </summary>
    public sealed class Chunk
    {
        public MemberKind Kind;
        public int SourceId;
        public Vec3 Half;
        public Vec3 StartPos;
        public Quat StartRot;
        public Vec3 EndPos;
        public Quat EndRot;
        /// <summary>Colour as 32-bit ARGB.</summary>
        public int Color;
        /// <summary>
        /// Part of the 0–1 playback time that passes before this piece starts to move.
        /// </summary>
        public double Delay;
    }

    /// <summary>
    /// A built collapse: the pieces with their start and end poses, the volumes and the view
    /// framing. CollapseEngine.Build fills it from a seed, so one seed always gives the same
    /// poses and volumes.
    /// </summary>
    public sealed class Simulation
    {
        public Chunk[] Chunks = new Chunk[0];
        /// <summary>Ground level: the lowest corner of all pieces.</summary>
        public double BaseZ;
        public int MemberCount;
        /// <summary>
        /// Material volume per MemberKind, indexed by the enum value (seven kinds).
        /// </summary>
        public double[] VolumeByKind = new double[7];
        public double SolidVolume;
        public double PileVolume;
        public double PileHeight;
        public Vec3 ViewTarget;
        public double ViewRadius;

        /// <summary>
        /// Pose of chunk <paramref name="index"/> at playback time t (0 standing, 1 collapsed).
        /// Each piece waits for its Delay, then falls with growing speed (the travelled share is
        /// the square of the elapsed share) while it turns towards its end rotation. With a damage
        /// view only role 0 pieces move, towards their rest pose; the others stay standing. A
        /// moving piece is never drawn through the ground.
        /// </summary>
        public void Pose(int index, double t, DamageView damage, out Vec3 pos, out Quat rot)
        {
            Chunk c = Chunks[index];
            pos = c.StartPos;
            rot = c.StartRot;
            Vec3 endPos = c.EndPos;
            Quat endRot = c.EndRot;
            if (damage != null)
            {
                if (damage.Role == null || index >= damage.Role.Length || damage.Role[index] != 0) return;
                // A piece DebrisRest could not settle keeps an empty rest entry and falls to its
                // collapse pose instead.
                if (damage.RestPos != null && damage.RestRot != null && index < damage.RestPos.Length && index < damage.RestRot.Length)
                {
                    Quat r = damage.RestRot[index];
                    if (r.W * r.W + r.X * r.X + r.Y * r.Y + r.Z * r.Z > 0.5) { endPos = damage.RestPos[index]; endRot = r; }
                }
            }
            double d = c.Delay < 0 ? 0 : (c.Delay > 0.95 ? 0.95 : c.Delay);
            double u = (t - d) / (1.0 - d);
            if (u <= 0) return;
            if (u >= 1) { pos = endPos; rot = endRot; return; }
            double e = u * u;
            pos = c.StartPos + (endPos - c.StartPos) * e;
            rot = Quat.Slerp(c.StartRot, endRot, e);
            // Blending position and rotation separately can dip a tipping piece below the ground
            // half way; it is lifted back onto the ground.
            var corners = new Vec3[8];
            CollapseEngine.WriteCorners(pos, rot, c.Half, corners);
            double low = corners[0].Z;
            for (int k = 1; k < 8; k++) if (corners[k].Z < low) low = corners[k].Z;
            if (low < BaseZ) pos.Z += BaseZ - low;
        }
    }

    /// <summary>
    /// What the stay check shows, per chunk (same index as Simulation.Chunks): Role 0 falls,
    /// 1 is a removed part under a standing verdict, 2 stays. RestPos and RestRot are the poses
    /// DebrisRest found for the falling pieces; entries of pieces that do not move stay default.
    /// </summary>
    public sealed class DamageView
    {
        public byte[] Role;
        public Vec3[] RestPos;
        public Quat[] RestRot;
        public bool HasMarker;
        public Vec3 Marker;
    }
}
