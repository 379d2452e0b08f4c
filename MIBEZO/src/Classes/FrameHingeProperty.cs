/*
 * Holds the editable definition of one frame hinge and a global 1-based list of such definitions.
 * A hinge keeps a nine-point normalized backbone, with moment and rotation arrays indexed like
 * PointLabels. It also keeps scale factors, acceptance multipliers and, for advanced behaviors
 * only, one extra parameter object chosen by Behavior. New hinges come from the constructor or the
 * factory methods, and EnsureAdvancedDefaults fills in a missing parameter object after Behavior
 * changes. FrameHingePropertyCatalog keeps hinges in a static array whose slot 0 is never used,
 * and Snapshot/Restore go through Clone so callers and the catalog hold separate instances.
 */
using System;

namespace MIBEZO.Classes
{
    /// <summary>
    /// CSI-like native frame hinge editor definition (FEMA moment-rotation member dialog).
    /// </summary>
    public class StructuralFrameHingeProperty
    {
        /// <summary>
        /// Nine points: A at the origin plus B, C, D and E on each side, in the order PointLabels
        /// lists them.
        /// </summary>
        public const int PointCount = 9; // IO..LS..CP..E at + and -

        // Hinge element + moment-rotation behavior (see HingeDefinitions.cs).
        public int HingeType { get; set; } = 1;
        /// <summary>
        /// The default is the M3 moment hinge, which is also the label BehaviorName returns for any
        /// value it does not recognize.
        /// </summary>
        public int Behavior { get; set; } = (int)HingeBehavior.M3;

        public string Name { get; set; } = "FH1";
        /// <summary>0-based moment-rotation curve family index. Default = FEMA 356.</summary>
        public int CurveType { get; set; } = 0;

        public bool Symmetric { get; set; } = true;
        public bool UseYieldMoment { get; set; } = true;
        public bool UseYieldRotation { get; set; } = true;
        public bool ShowAcceptanceOnPlot { get; set; } = true;

        /// <summary>
        /// Scale factors for the positive and negative sides; of these four, only RotationSfPos is
        /// read in this class, by GetAcceptanceRadians.
        /// </summary>
        public double MomentSfPos { get; set; } = 1.0;      // yield moment positive
        public double MomentSfNeg { get; set; } = 1.0;
        public double RotationSfPos { get; set; } = 1.0;    // yield rotation
        public double RotationSfNeg { get; set; } = 1.0;

        /// <summary>Acceptance multipliers as fractions of the yield rotation.</summary>
        public double AcceptanceIO { get; set; } = 2.0;
        /// <summary>
        /// With these defaults IO, LS and CP sit at 2, 4 and 6 times the yield rotation, the last
        /// equal to the ±6.0 C rotation of DefaultRotationOverSf.
        /// </summary>
        public double AcceptanceLS { get; set; } = 4.0;
        public double AcceptanceCP { get; set; } = 6.0;
        public int DropAfterE { get; set; } = 1;            // element drop after E
        public int HysteresisType { get; set; } = 0;         // Kinematic

        /// <summary>
        /// Both arrays are expected to hold PointCount entries: GetAcceptanceRadians reads index 8
        /// directly, and both Clone and GetAcceptanceRadians substitute the defaults when an array
        /// is null.
        /// </summary>
        public double[] MomentOverSf { get; set; }           // 9 pts, sign-preserved normalized moments
        public double[] RotationOverSf { get; set; }         // 9 pts, ordered rotations

        /// <summary>
        /// Fills both arrays with freshly built default arrays, so each instance owns its own
        /// copies.
        /// </summary>
        public StructuralFrameHingeProperty()
        {
            MomentOverSf = DefaultMomentOverSf();
            RotationOverSf = DefaultRotationOverSf();
        }

        /// <summary>
        /// A new array is built on every access, so a caller that modifies it affects no other
        /// caller; index 4 is the origin point A.
        /// </summary>
        public static string[] PointLabels =>
            new string[] { "E-", "D-", "C-", "B-", "A", "B", "C", "D", "E" };

        /// <summary>Human-readable behavior label for UI lists and dialogs.</summary>
        public static string BehaviorName(int behavior)
        {
            // Any value without a case, including negatives, falls back to "Moment M3", the same
            // label as the default Behavior.
            switch (behavior)
            {
                case (int)HingeBehavior.P: return "Axial P";
                case (int)HingeBehavior.V2: return "Shear V2";
                case (int)HingeBehavior.V3: return "Shear V3";
                case (int)HingeBehavior.T: return "Torsion T";
                case (int)HingeBehavior.M2: return "Moment M2";
                case (int)HingeBehavior.M3: return "Moment M3";
                case (int)HingeBehavior.InteractingM2M3: return "Interacting M2-M3";
                case (int)HingeBehavior.InteractingPM2: return "Interacting P-M2";
                case (int)HingeBehavior.InteractingPM3: return "Interacting P-M3";
                case (int)HingeBehavior.InteractingPM2M3: return "Interacting P-M2-M3";
                case (int)HingeBehavior.PmmConcrete: return "Parametric Concrete P-M2-M3";
                case (int)HingeBehavior.PmmSteel: return "Parametric Steel P-M2-M3";
                case (int)HingeBehavior.FiberPM3: return "Fiber P-M3";
                case (int)HingeBehavior.FiberPM2M3: return "Fiber P-M2-M3";
                default: return "Moment M3";
            }
        }

        /// <summary>All behavior labels in order.</summary>
        public static string[] AllBehaviorNames()
        {
            // Entry i is BehaviorName(i) for i from 0 to 13, so a position in this list equals the
            // integer passed to BehaviorName.
            string[] names = new string[14];
            for (int i = 0; i < names.Length; i++) names[i] = BehaviorName(i);
            return names;
        }

        /// <summary>True for the flexural degrees of freedom (M2/M3).</summary>
        public bool IsMomentDof => Behavior == (int)HingeBehavior.M2 || Behavior == (int)HingeBehavior.M3;

        /// <summary>Moment-rotation DOF: 0=M2, 1=M3.</summary>
        public int DofM2orM3 => Behavior == (int)HingeBehavior.M2 ? 0 : 1;

        /// <summary>
        /// Default moments are 0 at A, ±1.0 at B, ±1.25 at C, then ±0.2 at D and E. Paired with
        /// DefaultRotationOverSf, B sits at rotation 0, C and D share ±6.0 so the fall from 1.25 to
        /// 0.2 is vertical, and E reaches ±8.0.
        /// </summary>
        public static double[] DefaultMomentOverSf() =>
            new double[] { -0.2, -0.2, -1.25, -1.0, 0.0, 1.0, 1.25, 0.2, 0.2 };

        /// <summary>FEMA default normalized rotations.</summary>
        public static double[] DefaultRotationOverSf() =>
            new double[] { -8.0, -6.0, -6.0, 0.0, 0.0, 0.0, 6.0, 6.0, 8.0 };

        /// <summary>
        /// Copies every scalar field and clones both arrays, replacing a null array with the
        /// defaults. It then passes the copy to CloneAdvanced so the parameter objects are copied
        /// through their own Clone and not shared.
        /// </summary>
        public StructuralFrameHingeProperty Clone()
        {
            var copy = new StructuralFrameHingeProperty
            {
                Name = Name,
                CurveType = CurveType,
                HingeType = HingeType,
                Behavior = Behavior,
                Symmetric = Symmetric,
                UseYieldMoment = UseYieldMoment,
                UseYieldRotation = UseYieldRotation,
                ShowAcceptanceOnPlot = ShowAcceptanceOnPlot,
                MomentSfPos = MomentSfPos,
                MomentSfNeg = MomentSfNeg,
                RotationSfPos = RotationSfPos,
                RotationSfNeg = RotationSfNeg,
                AcceptanceIO = AcceptanceIO,
                AcceptanceLS = AcceptanceLS,
                AcceptanceCP = AcceptanceCP,
                DropAfterE = DropAfterE,
                HysteresisType = HysteresisType,
                MomentOverSf = (double[])(MomentOverSf ?? DefaultMomentOverSf()).Clone(),
                RotationOverSf = (double[])(RotationOverSf ?? DefaultRotationOverSf()).Clone(),
            };
            return CloneAdvanced(copy);
        }

        /// <summary>
        /// Sets every field explicitly to the same values the property initializers use. A null,
        /// empty or whitespace name becomes "FH1"; any other name is trimmed.
        /// </summary>
        public static StructuralFrameHingeProperty CreateDefaultMomentM3(string name)
        {
            return new StructuralFrameHingeProperty
            {
                Name = string.IsNullOrWhiteSpace(name) ? "FH1" : name.Trim(),
                CurveType = 0,
                Symmetric = true,
                UseYieldMoment = true,
                UseYieldRotation = true,
                ShowAcceptanceOnPlot = true,
                MomentSfPos = 1.0,
                MomentSfNeg = 1.0,
                RotationSfPos = 1.0,
                RotationSfNeg = 1.0,
                AcceptanceIO = 2.0,
                AcceptanceLS = 4.0,
                AcceptanceCP = 6.0,
                DropAfterE = 1,
                HysteresisType = 0,
                MomentOverSf = DefaultMomentOverSf(),
                RotationOverSf = DefaultRotationOverSf(),
                HingeType = 1,
                Behavior = (int)HingeBehavior.M3,
            };
        }

        /// <summary>Acceptance rotations (radians) for the acceptance inputs / plot extension.</summary>
        public void GetAcceptanceRadians(out double io, out double ls, out double cp, out double eAbs)
        {
            // yr is the positive-side yield rotation factor, floored at 1e-12 in magnitude; when
            // UseYieldRotation is false, yr is 1 and the multipliers act as radians directly.
            // Example: RotationSfPos = 0.01 gives io 0.02, ls 0.04 and cp 0.06.
            double yr = UseYieldRotation ? Math.Max(Math.Abs(RotationSfPos), 1e-12) : 1.0;
            io = AcceptanceIO * yr;
            ls = AcceptanceLS * yr;
            cp = AcceptanceCP * yr;
            var ro = RotationOverSf ?? DefaultRotationOverSf();
            // eAbs is the magnitude of point E scaled the same way; with the default rotations and
            // yr = 0.01 it is 8 × 0.01 = 0.08.
            eAbs = Math.Abs(ro[8]) * yr;
        }
        // ===== Advanced hinge definitions (behaviors 6-13) =====

        /// <summary>Interacting hinge parameters (behaviors 6-9). Null otherwise.</summary>
        public HingeInteractingData Interacting { get; set; }

        /// <summary>Parametric Concrete/Steel parameters (behaviors 10/11). Null otherwise.</summary>
        public HingeParametricData Parametric { get; set; }

        /// <summary>Section fiber-hinge parameters (behaviors 12/13). Null otherwise.</summary>
        public HingeFiberData Fiber { get; set; }

        /// <summary>True for behaviors 6-9 (interacting, multi-DOF).</summary>
        public bool IsInteracting => Behavior >= (int)HingeBehavior.InteractingM2M3
            && Behavior <= (int)HingeBehavior.InteractingPM2M3;

        /// <summary>True for behaviors 10/11 (parametric P-M-M).</summary>
        public bool IsParametric => Behavior == (int)HingeBehavior.PmmConcrete
            || Behavior == (int)HingeBehavior.PmmSteel;

        /// <summary>True for behaviors 12/13 (section fiber hinges P-M3 / P-M2-M3).</summary>
        public bool IsFiber => Behavior >= (int)HingeBehavior.FiberPM3
            && Behavior <= (int)HingeBehavior.FiberPM2M3;

        /// <summary>
        /// True when the hinge is drawn with a rotational (softening) backbone
        /// whose acceptance limits are meaningful: the ordinary flexural
        /// DOFs, the flexural-coupled interacting types, the parametric
        /// concrete/steel definitions and the fiber hinges. Axial, shear and
        /// torsion hinges keep their symmetric high-stiffness diagram.
        /// </summary>
        public bool SoftensFlexure => IsMomentDof || IsInteracting || IsParametric || IsFiber;

        /// <summary>
        /// Ensures the parameter container matching the current behavior
        /// exists (defaults are materialized lazily so editing a moment hinge
        /// allocates nothing).
        /// </summary>
        public void EnsureAdvancedDefaults()
        {
            // Only creates a container that is missing for the current behavior; existing
            // containers, including ones set under an earlier behavior, are left as they are.
            if (IsInteracting && Interacting == null)
                Interacting = HingeInteractingData.CreateDefaultForBehavior(Behavior);
            if (IsParametric && Parametric == null)
                Parametric = Behavior == (int)HingeBehavior.PmmConcrete
                    ? HingeParametricData.CreateDefaultConcrete()
                    : HingeParametricData.CreateDefaultSteel();
            if (IsFiber && Fiber == null)
                Fiber = Behavior == (int)HingeBehavior.FiberPM3
                    ? HingeFiberData.CreateDefaultPm3()
                    : HingeFiberData.CreateDefaultPm23();
        }

        /// <summary>Creates a hinge definition set to the given behavior.</summary>
        public static StructuralFrameHingeProperty CreateDefaultForBehavior(string name, int behavior)
        {
            // Starts from the M3 defaults (trimmed name or "FH1") and overrides Behavior; for M2
            // the name is reassigned to the argument exactly as given.
            var h = CreateDefaultMomentM3(name);
            h.Behavior = behavior;
            if (behavior == (int)HingeBehavior.M2)
            {
                h.Name = name;
            }
            // At most one advanced container is created, using the same behavior ranges as
            // IsInteracting, IsParametric and IsFiber; all other behaviors get none.
            if (IsInteractingBehavior(behavior))
                h.Interacting = HingeInteractingData.CreateDefaultForBehavior(behavior);
            else if (behavior == (int)HingeBehavior.PmmConcrete)
                h.Parametric = HingeParametricData.CreateDefaultConcrete();
            else if (behavior == (int)HingeBehavior.PmmSteel)
                h.Parametric = HingeParametricData.CreateDefaultSteel();
            else if (behavior == (int)HingeBehavior.FiberPM3)
                h.Fiber = HingeFiberData.CreateDefaultPm3();
            else if (behavior == (int)HingeBehavior.FiberPM2M3)
                h.Fiber = HingeFiberData.CreateDefaultPm23();
            return h;
        }

        public static bool IsInteractingBehavior(int b) =>
            b >= (int)HingeBehavior.InteractingM2M3 && b <= (int)HingeBehavior.InteractingPM2M3;

        // Copies the advanced payloads (deep clones) onto an existing clone.
        public StructuralFrameHingeProperty CloneAdvanced(StructuralFrameHingeProperty c)
        {
            // Null payloads stay null; the method returns the same object it was given, so Clone
            // can return its result directly.
            c.Interacting = Interacting != null ? Interacting.Clone() : null;
            c.Parametric = Parametric != null ? Parametric.Clone() : null;
            c.Fiber = Fiber != null ? Fiber.Clone() : null;
            return c;
        }
    }

    /// <summary>
    /// Global hinge property store with 1-based indexing.
    /// </summary>
    public static class FrameHingePropertyCatalog
    {
        /// <summary>
        /// Slot 0 is never used, so a catalog holding n hinges needs an array length of at least n
        /// + 1.
        /// </summary>
        private static StructuralFrameHingeProperty[] _items = new StructuralFrameHingeProperty[1];
        private static int _number;

        public static int Number
        {
            get => _number;
            set
            {
                // Negative values clamp to 0. Raising Number grows the array but does not fill the
                // new slots, so Get can return null inside the valid range.
                _number = value < 0 ? 0 : value;
                EnsureCapacity(_number);
            }
        }

        public static int Selected { get; set; }

        public static void Clear()
        {
            // Replaces the array instead of clearing it and resets Selected to 0.
            _number = 0;
            _items = new StructuralFrameHingeProperty[1];
            Selected = 0;
        }

        public static void EnsureCapacity(int n)
        {
            if (n < 0) n = 0;
            if (_items == null || _items.Length <= n)
            {
                // Grows to the larger of n + 1 and twice the current length, copying existing
                // entries across. For example, length 4 with n = 5 gives length 8, and length 1
                // with n = 1 gives 2.
                var next = new StructuralFrameHingeProperty[Math.Max(n + 1, (_items?.Length ?? 1) * 2)];
                if (_items != null) Array.Copy(_items, next, _items.Length);
                _items = next;
            }
        }

        public static StructuralFrameHingeProperty Get(int oneBased)
        {
            // Indices out of range, including 0, return null instead of throwing.
            if (oneBased < 1 || oneBased > _number) return null;
            return _items[oneBased];
        }

        public static void Set(int oneBased, StructuralFrameHingeProperty prop)
        {
            if (oneBased < 1) return;
            EnsureCapacity(oneBased);
            // Setting an index past the end extends Number and leaves any skipped slots null.
            if (oneBased > _number) _number = oneBased;
            _items[oneBased] = prop;
        }

        public static int Add(StructuralFrameHingeProperty prop)
        {
            // A null hinge is refused with 0, which is never a valid index; otherwise the new
            // hinge becomes the selected one.
            if (prop == null) return 0;
            EnsureCapacity(_number + 1);
            _number++;
            _items[_number] = prop;
            Selected = _number;
            return _number;
        }

        public static void RemoveAt(int oneBased)
        {
            if (oneBased < 1 || oneBased > _number) return;
            // Shifts later entries down one slot so indices stay dense. For example, removing 2 of
            // 4 moves 3 to 2 and 4 to 3, then clears slot 4.
            for (int i = oneBased; i < _number; i++)
                _items[i] = _items[i + 1];
            _items[_number] = null;
            _number--;
            // Selected is only clamped to the new count, so it becomes 0 when the list empties.
            // Removing an entry before the selected one leaves Selected on the hinge that moved
            // into that index.
            if (Selected > _number) Selected = _number;
        }

        /// <summary>
        /// Matches Name without regard to case and returns the first match, so names differing only
        /// in case hide the later one.
        /// </summary>
        public static StructuralFrameHingeProperty FindByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            for (int i = 1; i <= _number; i++)
            {
                var h = _items[i];
                if (h != null && string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase))
                    return h;
            }
            return null;
        }

        public static string NextDefaultName()
        {
            // Tries FH1, FH2 and so on, returning the first name FindByName does not find; the
            // loop ends because the catalog holds finitely many hinges.
            for (int i = 1;; i++)
            {
                string n = "FH" + i;
                if (FindByName(n) == null) return n;
            }
        }

        public static StructuralFrameHingeProperty[] Snapshot()
        {
            // The result has length Number + 1 with slot 0 null, the same layout as the internal
            // array. It holds clones, so later edits to stored hinges do not reach it.
            var copy = new StructuralFrameHingeProperty[_number + 1];
            for (int i = 1; i <= _number; i++)
                copy[i] = _items[i] != null ? _items[i].Clone() : null;
            return copy;
        }

        public static void Restore(StructuralFrameHingeProperty[] snapshot, int count)
        {
            Clear();
            if (snapshot == null || count < 1) return;
            EnsureCapacity(count);
            // Null snapshot entries are replaced by a default M3 hinge named "FH" plus the index.
            // Indices at or past snapshot.Length stay null while Number is still set to count.
            for (int i = 1; i <= count && i < snapshot.Length; i++)
                _items[i] = snapshot[i] != null ? snapshot[i].Clone() : StructuralFrameHingeProperty.CreateDefaultMomentM3("FH" + i);
            _number = count;
        }
    }

    // ===== Advanced hinge curve data models =====

    /// <summary>One axial-force level of an interacting hinge surface (P, Tension +, Compression -).</summary>
    public class HingeAxialForceLevel
    {
        /// <summary>
        /// Holds one axial force value; Clone returns a separate object with the same P.
        /// </summary>
        public double P { get; set; }

        public HingeAxialForceLevel Clone() => new HingeAxialForceLevel { P = P };
    }

    /// <summary>One angular slice of an interacting hinge surface (degrees from the positive axis).</summary>
    public class HingeCurveAngle
    {
        /// <summary>
        /// Holds one angle in degrees; Clone returns a separate object with the same value.
        /// </summary>
        public double AngleDeg { get; set; }

        public HingeCurveAngle Clone() => new HingeCurveAngle { AngleDeg = AngleDeg };
    }
}
