/*
 * Provides growable zero-based arrays of one, two and three dimensions, plus a one-based entity
 * list. DynamicArray1D wraps a List<T>, DynamicArray2D is a list of 1D rows, and DynamicArray3D is
 * a list of 2D layers. Every read or write through an indexer first extends the outer and inner
 * lists with default values up to the requested position. Implicit conversions copy to and from
 * plain rectangular arrays, and ToArray sizes its result by the longest row or layer.
 * IndexedEntityCollection keeps each entity's Index equal to its 1-based position as items are
 * added, replaced and removed.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Zero-based vector that grows on access and converts to and from plain arrays.
    /// </summary>
    public class DynamicArray1D<T>
    {
        private readonly List<T> _items = new List<T>();

        public int Length => _items.Count;

        public T this[int index]
        {
            // Reads grow the vector too: reading index 5 of an empty vector adds six default
            // values and leaves Length at 6.
            get { Ensure(index); return _items[index]; }
            set { Ensure(index); _items[index] = value; }
        }

        public int GetLength(int dimension)
        {
            if (dimension != 0) throw new ArgumentOutOfRangeException(nameof(dimension));
            return Length;
        }

        /// <summary>
        /// Any non-negative index is accepted with no upper limit, so a large index allocates that
        /// many elements.
        /// </summary>
        public void Ensure(int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
            while (_items.Count <= index) _items.Add(default(T));
        }

        /// <summary>
        /// Replaces the contents rather than merging; a null source leaves the vector empty.
        /// </summary>
        public void CopyFrom(T[] source)
        {
            _items.Clear();
            if (source == null) return;
            _items.Capacity = source.Length;
            for (int i = 0; i < source.Length; i++) _items.Add(source[i]);
        }

        public T[] ToArray() => _items.ToArray();

        /// <summary>
        /// Both conversions copy, so edits to either side after conversion do not reach the other.
        /// A null array converts to an empty wrapper, and a null wrapper converts to null.
        /// </summary>
        public static implicit operator DynamicArray1D<T>(T[] source)
        {
            var r = new DynamicArray1D<T>(); r.CopyFrom(source); return r;
        }

        public static implicit operator T[](DynamicArray1D<T> source)
            => source == null ? null : source.ToArray();
    }

    public class DynamicArray2D<T>
    {
        /// <summary>
        /// Rows may have different lengths, and each row grows on its own when a column past its
        /// end is touched.
        /// </summary>
        private readonly List<DynamicArray1D<T>> _rows = new List<DynamicArray1D<T>>();

        public T this[int row, int col]
        {
            get { EnsureRow(row); return _rows[row][col]; }
            set { EnsureRow(row); _rows[row][col] = value; }
        }

        /// <summary>
        /// Dimension 0 counts rows, including rows created only to reach a higher row. Dimension 1
        /// reports the longest row, so rows of length 2 and 5 give 5.
        /// </summary>
        public int GetLength(int dimension)
        {
            if (dimension == 0) return _rows.Count;
            if (dimension == 1)
            {
                int max = 0;
                for (int r = 0; r < _rows.Count; r++)
                    if (_rows[r].Length > max) max = _rows[r].Length;
                return max;
            }
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        private void EnsureRow(int row)
        {
            if (row < 0) throw new ArgumentOutOfRangeException(nameof(row));
            while (_rows.Count <= row) _rows.Add(new DynamicArray1D<T>());
        }

        /// <summary>
        /// Every row gets the source's column count, so a copied array is rectangular; a null
        /// source leaves no rows.
        /// </summary>
        public void CopyFrom(T[,] source)
        {
            _rows.Clear();
            if (source == null) return;
            int rows = source.GetLength(0);
            for (int i = 0; i < rows; i++)
            {
                int cols = source.GetLength(1);
                var row = new DynamicArray1D<T>();
                for (int j = 0; j < cols; j++) row[j] = source[i, j];
                _rows.Add(row);
            }
        }

        /// <summary>
        /// Reads go through the indexer, so rows shorter than the longest are padded with defaults
        /// in the wrapper itself as well as in the result. Example: rows of length 2 and 5 give a
        /// 2×5 array, and afterwards the first row also has length 5.
        /// </summary>
        public T[,] ToArray()
        {
            int rows = GetLength(0), cols = GetLength(1);
            var result = new T[rows, cols];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    result[i, j] = this[i, j];
            return result;
        }

        public static implicit operator DynamicArray2D<T>(T[,] source)
        {
            var r = new DynamicArray2D<T>(); r.CopyFrom(source); return r;
        }

        public static implicit operator T[,](DynamicArray2D<T> source)
            => source == null ? null : source.ToArray();
    }

    public class DynamicArray3D<T>
    {
        private readonly List<DynamicArray2D<T>> _layers = new List<DynamicArray2D<T>>();

        public T this[int i, int j, int k]
        {
            get { EnsureLayer(i); return _layers[i][j, k]; }
            set { EnsureLayer(i); _layers[i][j, k] = value; }
        }

        /// <summary>
        /// Dimension 1 is the largest row count in any layer and dimension 2 the longest row in any
        /// layer, each taken separately, so layers of 2×5 and 4×3 report 2, 4 and 5.
        /// </summary>
        public int GetLength(int dimension)
        {
            if (dimension == 0) return _layers.Count;
            if (dimension == 1)
            {
                int max = 0;
                for (int n = 0; n < _layers.Count; n++)
                {
                    int len = _layers[n].GetLength(0);
                    if (len > max) max = len;
                }
                return max;
            }
            if (dimension == 2)
            {
                int max = 0;
                for (int n = 0; n < _layers.Count; n++)
                {
                    int len = _layers[n].GetLength(1);
                    if (len > max) max = len;
                }
                return max;
            }
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        private void EnsureLayer(int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
            while (_layers.Count <= index) _layers.Add(new DynamicArray2D<T>());
        }

        public void CopyFrom(T[,,] source)
        {
            _layers.Clear();
            if (source == null) return;
            int n = source.GetLength(0);
            for (int i = 0; i < n; i++)
            {
                int d1 = source.GetLength(1);
                int d2 = source.GetLength(2);
                var layer = new DynamicArray2D<T>();
                for (int j = 0; j < d1; j++)
                    for (int k = 0; k < d2; k++)
                        layer[j, k] = source[i, j, k];
                _layers.Add(layer);
            }
        }

        /// <summary>
        /// As in the 2D form, filling through the indexer pads every layer to the largest row and
        /// column counts found.
        /// </summary>
        public T[,,] ToArray()
        {
            int n = GetLength(0), d1 = GetLength(1), d2 = GetLength(2);
            var result = new T[n, d1, d2];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < d1; j++)
                    for (int k = 0; k < d2; k++)
                        result[i, j, k] = this[i, j, k];
            return result;
        }

        public static implicit operator DynamicArray3D<T>(T[,,] source)
        {
            var r = new DynamicArray3D<T>(); r.CopyFrom(source); return r;
        }

        public static implicit operator T[,,](DynamicArray3D<T> source)
            => source == null ? null : source.ToArray();
    }

    /// <summary>Named 1-based collection for newly touched structural domains.</summary>
    public sealed class IndexedEntityCollection<T> : System.Collections.Generic.IEnumerable<T>
        where T : class, IStructuralEntity
    {
        /// <summary>
        /// Position p in the list holds the entity whose Index is p + 1; Add, Replace and RemoveAt
        /// each restore that after changing the list.
        /// </summary>
        private readonly System.Collections.Generic.List<T> _items = new System.Collections.Generic.List<T>();

        public int Count => _items.Count;
        public T this[int oneBasedIndex]
        {
            // Only the lower bound is checked here; an index past Count throws from List<T>
            // instead.
            get { ValidateIndex(oneBasedIndex); return _items[oneBasedIndex - 1]; }
        }

        /// <summary>
        /// Returns false both for an index out of range and for a null slot, so true guarantees a
        /// non-null entity.
        /// </summary>
        public bool TryGet(int oneBasedIndex, out T entity)
        {
            if (oneBasedIndex < 1 || oneBasedIndex > _items.Count)
            {
                entity = null;
                return false;
            }
            entity = _items[oneBasedIndex - 1];
            return entity != null;
        }

        /// <summary>
        /// The factory receives the next index, and Index is set to that value afterwards, so a
        /// factory that sets another value is overridden.
        /// </summary>
        public T Add(Func<int, T> factory)
        {
            int id = _items.Count + 1;
            T e = factory(id);
            e.Index = id;
            _items.Add(e);
            return e;
        }
        /// <summary>
        /// An entity with Index 0 or less is numbered automatically. Any other Index must equal
        /// Count + 1: with three items only 4 is accepted, and anything else throws without adding.
        /// </summary>
        public void Add(T entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            if (entity.Index <= 0) entity.Index = _items.Count + 1;
            if (entity.Index != _items.Count + 1)
                throw new InvalidOperationException($"Expected next index {_items.Count + 1}, got {entity.Index}.");
            _items.Add(entity);
        }
        public void Replace(int oneBasedIndex, T entity)
        {
            ValidateIndex(oneBasedIndex);
            entity.Index = oneBasedIndex;
            _items[oneBasedIndex - 1] = entity;
        }
        /// <summary>
        /// Example: removing 2 from items 1 to 4 moves the former items 3 and 4 to positions 2 and
        /// 3 and rewrites their Index.
        /// </summary>
        public void RemoveAt(int oneBasedIndex)
        {
            ValidateIndex(oneBasedIndex);
            _items.RemoveAt(oneBasedIndex - 1);
            ReindexFrom(oneBasedIndex);
        }
        public void Clear() => _items.Clear();
        /// <summary>
        /// Returns the live list rather than a copy, so callers see later changes.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<T> AsReadOnly() => _items;
        public System.Collections.Generic.IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        private void ReindexFrom(int startOneBased)
        {
            for (int i = startOneBased - 1; i < _items.Count; i++)
                _items[i].Index = i + 1;
        }

        private static void ValidateIndex(int oneBasedIndex)
        {
            if (oneBasedIndex < 1) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based indexing.");
        }
    }
}
