/*
 * Keeps shared static counters and indexes for four structural element kinds: soils, slabs, walls
 * and footings, each in a class of the same shape. Assigning Number clamps negative values to zero
 * and works on the matching list in the shared StructuralModelStore model. For a positive count,
 * it then passes the count to that kind's store-access capacity helper. The remaining static
 * fields are plain shared values that any code can read or set without checks.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    #region Soil
    //----------------------Soil-----------------------------------

    class Soil
    {
        private static int _number;

        public static int Number
        {
            get => _number;
            set
            {
                // Example: assigning -3 stores 0, and with a count of zero the capacity call below
                // is skipped.
                _number = value < 0 ? 0 : value;
                var list = StructuralModelStore.Instance.Model.Soils;
                while (list.Count > _number) list.RemoveAt(list.Count);
                if (_number > 0) SoilStoreAccess.EnsureSoilCapacity(_number);
            }
        }
        /// <summary>
        /// Unlike Number, these fields have no setter logic, so assigning them has no effect on the
        /// model lists.
        /// </summary>
        public static int SelectedToDraw;
        public static int Selected;
        public static int Numberd;
    }




    #endregion
    #region Slab
    //---------------------------- Slab ---------------------------------
    class Slab
    {
        private static int _number;

        public static int Number
        {
            get => _number;
            set
            {
                // The same clamping and positive-only capacity call as Soil.Number, applied to the
                // model's Slabs list.
                _number = value < 0 ? 0 : value;
                var list = StructuralModelStore.Instance.Model.Slabs;
                while (list.Count > _number) list.RemoveAt(list.Count);
                if (_number > 0) SlabStoreAccess.EnsureSlabCapacity(_number);
            }
        }
        public static int SelectedToDraw;
        public static int Selected;
        public static int Numberd;
    }
    #endregion

    #region Wall
    //-----------------------Wall------------------------------------
    class Wall
    {
        private static int _number;

        public static int Number
        {
            get => _number;
            set
            {
                // The same rules again, here tied to the model's Walls list and WallStoreAccess.
                _number = value < 0 ? 0 : value;
                var list = StructuralModelStore.Instance.Model.Walls;
                while (list.Count > _number) list.RemoveAt(list.Count);
                if (_number > 0) WallStoreAccess.EnsureWallCapacity(_number);
            }
        }
        public static int SelectedToDraw;
        public static int Selected;
        public static int Numberd;
    }
    #endregion
    #region Footing
    //----------------------Footing------------------------------------------
    class Footing
    {
        private static int _number;

        public static int Number
        {
            get => _number;
            set
            {
                // The same rules for footings: a negative value becomes zero, and zero skips
                // EnsureFootingCapacity.
                _number = value < 0 ? 0 : value;
                var list = StructuralModelStore.Instance.Model.Footings;
                while (list.Count > _number) list.RemoveAt(list.Count);
                if (_number > 0) FootingStoreAccess.EnsureFootingCapacity(_number);
            }
        }
        public static int SelectedToDraw;
        public static int Selected;
        public static int Numberd;

    }
    #endregion
}
