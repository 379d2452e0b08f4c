using MIBEZO.Core.Model;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// One DXF source attached to a single story (local model coordinates, metres).
    /// Navigator lists native source names; bgimgname is only the GPU mesh key.
    /// </summary>
    public sealed class PlanUnderlayImage
    {
        /// <summary>
        /// These are plain fields with no validation, so callers have to keep the values in range
        /// themselves.
        /// </summary>
        public string Id;
        public int Story;
        public string Name;
        public double OriginX;
        public double OriginY;
        public double WidthM;
        public double HeightM;
        public double RotationDeg;
        /// <summary>
        /// Opacity is a percentage from 0 to 100, not an 8-bit alpha value.
        /// </summary>
        public int Opacity;         // 0-100
        public bool Visible;
        public bool Locked;

        /// <summary>
        /// bgimgname key for bg_find_background_image / vertex buffers.
        /// Unique per CAD file (e.g. filename.dxf); multiple geometry layers share
        /// one mesh under this key.
        /// </summary>
        public string ContentKey;

        /// <summary>
        /// Creates a member-wise copy. Every field is a string or a value type, so the copy shares
        /// nothing that can be changed through it.
        /// </summary>
        public PlanUnderlayImage Clone() =>
            new PlanUnderlayImage
            {
                Id = Id, Story = Story, Name = Name,
                OriginX = OriginX, OriginY = OriginY,
                WidthM = WidthM, HeightM = HeightM, RotationDeg = RotationDeg,
                Opacity = Opacity, Visible = Visible, Locked = Locked, ContentKey = ContentKey,
            };
    }
}
