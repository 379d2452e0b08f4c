/*
 * Saves copies of the load and element input arrays on the first call, then writes those copies
 * back on every later call. The flag _recoverSnapValid separates the two cases, and no code here
 * clears it. A restore call also marks every RLFef entry's ResApplied as false.
 */
using System;

namespace MIBEZO {
    internal partial class AnalysisModel {
        /// <summary>
        /// Array.Clone is shallow, so arrays of reference types share their elements with the copy.
        /// Null passes through as null.
        /// </summary>
        private static T RsClone<T>(T a) where T : class {
            return a != null ? (T)((Array)(object)a).Clone() : null;
        }

        /// <summary>
        /// With no snapshot, dst is returned unchanged. Otherwise the snapshot's values go into dst
        /// in place when the shapes match, or into a fresh clone when they don't.
        /// </summary>
        private static T RsBack<T>(T dst, T snap) where T : class {
            if (snap == null)
                return dst;
            var s = (Array)(object)snap;
            var d = (Array)(object)dst;
            // An in-place copy keeps the same array object, so other references to dst see the
            // restored values.
            if (d != null && d.Length == s.Length && d.Rank == s.Rank) {
                Array.Copy(s, d, s.Length);
                return dst;
            }
            return (T)s.Clone();
        }

        private void RecoverInputsSnapshotOrRestore() {
            if (!_recoverSnapValid) {
                _rsEXD = RsClone(ELforceEXD);
                _rsEXP = RsClone(ELforceEXP);
                _rsEXDself = RsClone(ELforceEXDself);
                _rsLD1 = RsClone(LoadDDistance1);
                _rsLD2 = RsClone(LoadDDistance2);
                _rsLD3 = RsClone(LoadDDistance3);
                _rsLD4 = RsClone(LoadDDistance4);
                _rsLP = RsClone(LoadPDistance);
                _rsL = RsClone(ElementL);
                _rsOI = RsClone(ElementEndOffsetI);
                _rsOJ = RsClone(ElementEndOffsetJ);
                _rsELf = RsClone(ELforce);
                _recoverSnapValid = true;
            } else {
                ELforceEXD = RsBack(ELforceEXD, _rsEXD);
                ELforceEXP = RsBack(ELforceEXP, _rsEXP);
                ELforceEXDself = RsBack(ELforceEXDself, _rsEXDself);
                LoadDDistance1 = RsBack(LoadDDistance1, _rsLD1);
                LoadDDistance2 = RsBack(LoadDDistance2, _rsLD2);
                LoadDDistance3 = RsBack(LoadDDistance3, _rsLD3);
                LoadDDistance4 = RsBack(LoadDDistance4, _rsLD4);
                LoadPDistance = RsBack(LoadPDistance, _rsLP);
                ElementL = RsBack(ElementL, _rsL);
                ElementEndOffsetI = RsBack(ElementEndOffsetI, _rsOI);
                ElementEndOffsetJ = RsBack(ElementEndOffsetJ, _rsOJ);
                ELforce = RsBack(ELforce, _rsELf);
                // Clears the applied flags so each RLFef entry reads as not applied after the
                // inputs are restored.
                foreach (var kv in RLFef) {
                    kv.Value.ResApplied = false;
                }
            }
        }
    }
}
