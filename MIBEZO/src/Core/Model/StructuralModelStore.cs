/*
 * Holds a process-wide StructuralModel together with its frame result cache, and raises
 * ModelChanged after each change it makes. The Add methods pass a factory to the collection's Add,
 * which supplies the new index, then notify listeners. Reset and ResetGeometryForTempOpen clear
 * the model, zero the static Number counters on the surface, mesh and joint classes, and
 * invalidate the plan and 3D view caches before notifying. RemoveShell and MarkDirty also update
 * the model metadata.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public sealed class StructuralModelStore
    {
        /// <summary>
        /// The single instance is created on first access to Instance; Lazy&lt;T&gt; created this
        /// way is thread-safe.
        /// </summary>
        private static readonly Lazy<StructuralModelStore> _instance =
            new Lazy<StructuralModelStore>(() => new StructuralModelStore());

        public static StructuralModelStore Instance => _instance.Value;

        private StructuralModelStore()
        {
        }

        /// <summary>
        /// The setter is private, so the model can only be swapped through ReplaceModel, which
        /// notifies listeners.
        /// </summary>
        public StructuralModel Model { get; private set; } = new StructuralModel();

        /// <summary>
        /// Spektral analiz sonucunun bulundugu tek kaynak.
        /// </summary>
        public FrameAnalysisResultsCache FrameResults { get; } = new FrameAnalysisResultsCache();

        /// <summary>
        /// StructuralModel tek otorite modeldir.
        /// </summary>
        public bool UseAsAuthoritativeSource { get; set; } = true;
        
        /// <summary>
        /// Raised synchronously on the calling thread at the end of every mutator through
        /// NotifyChanged.
        /// </summary>
        public event Action ModelChanged;

        /// <summary>
        /// Neither Reset nor ResetGeometryForTempOpen touches this array.
        /// </summary>
        public double[,] MassNodeR { get; set; }
        /// <summary>
        /// Çalışan uygulama için tek modeli sıfırlar.
        /// XML yükleme/kaydetme işlemi yoktur.
        /// </summary>
        public void Reset()
        {
            // The side stores and the model are cleared first, then the counters and view caches,
            // and listeners are notified last so they see the empty state.
            ElementTagStore.Clear();
            SurveyPointStore.Clear();
            AddInDataStore.Clear();
            Model.Clear();

            SurfaceShell.Number = 0;
            SurfaceFrame.Number = 0;
            SurfaceArchWall.Number = 0;
            SurfaceStair.Number = 0;
            SurfaceRoof.Number = 0;
            ShellMesh.Number = 0;
            JointMesh.Number = 0;
            JointPlan.Number = 0;
            JointSEC.Number = 0;

            Classes.PlanView.PlanFrameShapeCache.InvalidateAll();
            Classes.View3D.View3DOsnapAccel.Invalidate();

            NotifyChanged();
        }

        /// <summary>
        /// Geçici dosyadan model açmadan önce geometriyi temizler.
        /// <see cref="Reset"/> ile aynı sayaç sıfırlamalarına sahiptir.
        /// </summary>
        public void ResetGeometryForTempOpen()
        {
            // Unlike Reset, ElementTagStore, SurveyPointStore and AddInDataStore are left
            // untouched. The counter list matches Reset and must be changed in both places.
            Model.ClearGeometryForTempOpen();

            SurfaceShell.Number = 0;
            SurfaceFrame.Number = 0;
            SurfaceArchWall.Number = 0;
            SurfaceStair.Number = 0;
            SurfaceRoof.Number = 0;
            ShellMesh.Number = 0;
            JointMesh.Number = 0;
            JointPlan.Number = 0;
            JointSEC.Number = 0;

            Classes.PlanView.PlanFrameShapeCache.InvalidateAll();
            Classes.View3D.View3DOsnapAccel.Invalidate();

            NotifyChanged();
        }

        public StructuralJoint AddJoint(double x, double y, double z)
        {
            // The collection passes the index it assigns into the factory, so the joint's Index
            // agrees with its position.
            var joint = Model.Joints.Add(idx => new StructuralJoint
            {
                Index = idx,
                X = x,
                Y = y,
                Z = z
            });

            NotifyChanged();
            return joint;
        }
        public StructuralFrameElement AddFrame(int startJoint, int endJoint, int sectionIndex, double rotationAngle = 0)
        {
            var frame = Model.FrameElements.Add(idx => new StructuralFrameElement
            {
                Index = idx,
                StartJointIndex = startJoint,
                EndJointIndex = endJoint,
                SectionIndex = sectionIndex,
                RotationAngle = rotationAngle
            });

            // A joint index that is not found is skipped, so the frame is still added, just
            // without that back-reference.
            if (Model.Joints.TryGet(startJoint, out var sj))
                sj.ConnectedFrameIndices.Add(frame.Index);

            if (Model.Joints.TryGet(endJoint, out var ej))
                ej.ConnectedFrameIndices.Add(frame.Index);

            NotifyChanged();
            return frame;
        }
        public StructuralShellElement AddShell(int sectionIndex, params int[] jointIndices)
        {
            var shell = Model.ShellElements.Add(idx => new StructuralShellElement
            {
                Index = idx,
                SectionIndex = sectionIndex
            });

            // The given joint indices are copied into the shell, but unlike frames, no
            // back-references are added to the joints; an empty argument list gives a shell with
            // no joints.
            shell.JointIndices.AddRange(jointIndices);
            NotifyChanged();
            return shell;
        }
        public bool RemoveShell(int oneBasedIndex)
        {
            if (!Model.ShellElements.TryGet(oneBasedIndex, out var shell))
                return false;

            Model.ShellElements.RemoveAt(oneBasedIndex);
            // MarkDirty sets the dirty flag and timestamp and then notifies. The Add methods
            // notify without marking the model dirty.
            MarkDirty();
            return true;
        }
        public StructuralMaterial AddMaterial(string name, MaterialKind kind = MaterialKind.Steel)
        {
            var mat = Model.Materials.Add(idx => new StructuralMaterial
            {
                Index = idx,
                Name = name,
                Kind = kind
            });

            NotifyChanged();
            return mat;
        }
        public StructuralSection AddSection(string name, int materialIndex)
        {
            var sec = Model.Sections.Add(idx => new StructuralSection
            {
                Index = idx,
                Name = name,
                MaterialIndex = materialIndex
            });

            NotifyChanged();
            return sec;
        }
        public void ReplaceModel(StructuralModel model)
        {
            // A null model throws before anything changes, so Model is never null.
            Model = model ?? throw new ArgumentNullException(nameof(model));
            NotifyChanged();
        }
        public void MarkDirty()
        {
            Model.Metadata.IsDirty = true;
            Model.Metadata.LastModifiedUtc = DateTime.UtcNow;
            NotifyChanged();
        }

        private void NotifyChanged()
        {
            // The null-conditional call makes a change with no subscribers do nothing.
            ModelChanged?.Invoke();
        }
    }
}
