/*
 * Renumbers a structural model's joints so that joints joined by a frame or by a shell edge get
 * numbers close together, which narrows the bandwidth of any joint-indexed matrix. The constructor
 * stores the counts and element tables and checks them. ReorderJoints then builds a neighbour set
 * for each joint, picks a low-degree start joint, walks the graph breadth-first, optionally
 * reverses that walk, and writes each joint's new number into JointOrder. CalculateBandwidth and
 * CalculateBandwidthStatistics read JointOrder, so called before ReorderJoints they see only zeros
 * and report zero distances. Joints are numbered from 1 throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIBEZO.Analysis_Forms
{
    public class JointOrderingOptimizer
    {
        private readonly int _jointNumber;
        private readonly int _frameNumber;
        private readonly int _shellNumber;
        private readonly FrameOptimizer[] _frameElements;
        /// <summary>
        /// Shell connectivity table: row r, for r from 1 to _shellNumber, holds the four corner
        /// joints of one shell in columns 1 to 4. Row 0 and column 0 are never read.
        /// </summary>
        private readonly int[,] _elementJoints;
        /// <summary>
        /// Maps an original joint number to its new 1-based position. It is sized jointNumber + 1
        /// so joint numbers index it directly, and slot 0 is never written.
        /// </summary>
        private readonly int[] _jointOrder;
        /// <summary>
        /// When true, ReorderJoints reverses the breadth-first list before numbering, so the start
        /// joint receives the highest number instead of 1.
        /// </summary>
        private bool _useReverseCuthillMcKee = true;
        private bool _useParallelProcessing = false;


     

    /// <summary>
    /// Returns the live array, not a copy, so writes by a caller change what the bandwidth methods
    /// read.
    /// </summary>
    public int[] JointOrder => _jointOrder;
    
    /// <summary>
    /// استخدام خوارزمية Reverse Cuthill-McKee لتقليل عرض النطاق
    /// </summary>
    public bool UseReverseCuthillMcKee 
    { 
        get => _useReverseCuthillMcKee; 
        set => _useReverseCuthillMcKee = value; 
    }
    
    public JointOrderingOptimizer(
        int jointNumber,
        int frameNumber,
        int shellNumber,
        FrameOptimizer[] frameElements,
        int[,] elementJoints)
    {
        _jointNumber = jointNumber;
        _frameNumber = frameNumber;
        _shellNumber = shellNumber;
        // Only a null array is rejected here; null entries inside the frame array are allowed and
        // are skipped when edges are built.
        _frameElements = frameElements ?? throw new ArgumentNullException(nameof(frameElements));
        _elementJoints = elementJoints ?? throw new ArgumentNullException(nameof(elementJoints));
        _jointOrder = new int[jointNumber + 1];
        
        // Runs after every field is assigned because the checks read the fields; a failed check
        // throws out of the constructor, so no instance is returned.
        ValidateInputs();
    }
    
    /// <summary>
    /// خوارزمية محسنة لإعادة ترتيب العقد باستخدام BFS مع heuristics
    /// </summary>
    public void ReorderJoints()
    {
        // Any exception from the steps below is rethrown as InvalidOperationException with the
        // original as the inner exception. This covers a joint number out of range in an element,
        // or a model in which no joint has a neighbour.
        try
        {
            // 1. بناء قائمة الجوار بكفاءة
            var adjacency = BuildAdjacencyList();
            
            // 2. اختيار العقدة البداية الأمثل
            int startJoint = FindOptimalStartJoint(adjacency);
            
            // 3. تنفيذ BFS مع قواعد أولوية
            var order = PerformBFSOrdering(startJoint, adjacency);
            
            // 4. تطبيق Reverse Cuthill-McKee إذا كان مفعلاً
            if (_useReverseCuthillMcKee)
            {
                // List<int>.Reverse works in place. It maps position p to N + 1 - p, so the
                // distance between any two joints, and therefore CalculateBandwidth, comes out the
                // same whether or not the list is reversed.
                order.Reverse();
            }
            
            // 5. تعيين الترتيب النهائي
            AssignJointOrder(order);
            
            // 6. التحقق من صحة الترتيب
            ValidateOrderingResult();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("فشل في إعادة ترتيب العقد", ex);
        }
    }
    
    /// <summary>
    /// حساب عرض النطاق الأقصى بعد التحسين
    /// </summary>
    public int CalculateBandwidth()
    {
        int maxBandwidth = 0;
        
        // Each joint is tested against every other joint through AreJointsConnected, which rescans
        // all frames and shells. The cost grows with the square of the joint count times the
        // element count. Example: a chain 1-2-3 numbered 3, 2, 1 gives distances 1 and 1, so the
        // bandwidth is 1.
        for (int i = 1; i <= _jointNumber; i++)
        {
            int jointI = i;
            int localMax = 0;
            
            for (int j = 1; j <= _jointNumber; j++)
            {
                if (AreJointsConnected(jointI, j))
                {
                    int distance = Math.Abs(_jointOrder[jointI] - _jointOrder[j]);
                    localMax = Math.Max(localMax, distance);
                }
            }
            
            maxBandwidth = Math.Max(maxBandwidth, localMax);
        }
        
        return maxBandwidth;
    }
    
    #region Private Implementation Methods
    
    /// <summary>
    /// بناء قائمة الجوار باستخدام HashSet للكفاءة
    /// </summary>
    private Dictionary<int, HashSet<int>> BuildAdjacencyList()
    {
        // Every joint gets an entry, even one that belongs to no element, so the later lookups
        // adj[n] never miss a key.
        var adjacency = new Dictionary<int, HashSet<int>>();
        
        // تهيئة القوائم
        for (int i = 1; i <= _jointNumber; i++)
        {
            adjacency[i] = new HashSet<int>();
        }
        
        // إضافة الاتصالات من العناصر الإطارية
        for (int frameIdx = 0; frameIdx < _frameNumber; frameIdx++)
        {
            // The type pattern fails for a null entry, so missing frames add no edge.
            if (_frameElements[frameIdx] is FrameOptimizer frame)
            {
                int i = frame.FirstJoint;
                int j = frame.SecondJoint;
                AddUndirectedEdge(adjacency, i, j);
            }
        }
        
        // إضافة الاتصالات من العناصر السطحية
        for (int shellIdx = 0; shellIdx < _shellNumber; shellIdx++)
        {
            // Row shellIdx + 1 is read because the table is 1-based. Columns 1 to 4 are taken as
            // corners in perimeter order.
            int node1 = _elementJoints[shellIdx + 1, 1];
            int node2 = _elementJoints[shellIdx + 1, 2];
            int node3 = _elementJoints[shellIdx + 1, 3];
            int node4 = _elementJoints[shellIdx + 1, 4];
            
            // التحقق من أن العناصر الأساسية غير صفرية
            if (node1 < 1 || node2 < 1 || node3 < 1 || node4 < 1)
                continue;
                
            // إضافة الحواف بناءً على نوع العنصر
            AddUndirectedEdge(adjacency, node1, node2);
            AddUndirectedEdge(adjacency, node2, node3);
            AddUndirectedEdge(adjacency, node3, node4);
            AddUndirectedEdge(adjacency, node4, node1);
        }
        
        return adjacency;
    }
    
    /// <summary>
    /// إضافة حواف غير موجهة بين عقدتين
    /// </summary>
    private void AddUndirectedEdge(Dictionary<int, HashSet<int>> adj, int a, int b)
    {
        // Frame joints pass through this check as well, so one frame that names joint 0 or a joint
        // above _jointNumber aborts the whole reordering.
        if (a < 1 || a > _jointNumber || b < 1 || b > _jointNumber)
            throw new ArgumentOutOfRangeException($"العقدة {a} أو {b} خارج النطاق المسموح");
            
        // HashSet ignores an edge that is already present, such as a side shared by two shells or
        // a duplicated frame. Set sizes therefore count distinct neighbours.
        adj[a].Add(b);
        adj[b].Add(a);
    }
    
    /// <summary>
    /// اختيار العقدة البداية الأمثل بناءً على الدرجة والملاءمة للانتشار
    /// </summary>
    private int FindOptimalStartJoint(Dictionary<int, HashSet<int>> adj)
    {
        // 1. الأولوية: عقدة ذات أقل درجة
        var minDegree = adj.Where(kvp => kvp.Value.Count > 0)
                          .Min(kvp => kvp.Value.Count);
        
        // minDegree above is taken only over joints with at least one neighbour, so an isolated
        // joint is never the start. If no joint has a neighbour, that sequence is empty and Min
        // throws InvalidOperationException.
        var minDegreeNodes = adj.Where(kvp => kvp.Value.Count == minDegree && 
                                             kvp.Value.Count > 0)
                               .Select(kvp => kvp.Key)
                               .ToList();
        
        if (minDegreeNodes.Count == 0)
            throw new InvalidOperationException("لا توجد عقد صالحة للبدء");
        
        // 2. إذا كانت هناك عدة عقد، اختر الأفضل لبدء BFS
        if (minDegreeNodes.Count == 1)
        {
            // A unique minimum-degree joint is returned at once, without measuring its
            // breadth-first levels.
            return minDegreeNodes[0];
        }
        
        // 3. حساب معامل الملاءمة لكل عقدة مرشحة
        var candidateMetrics = new Dictionary<int, double>();
        
        // استخدام المعالجة المتوازية إذا كان العدد كبيراً
        if (_useParallelProcessing && minDegreeNodes.Count > 10)
        {
            System.Threading.Tasks.Parallel.ForEach(minDegreeNodes, start =>
            {
                var (levels, maxWidth) = ComputeBFSMetrics(start, adj);
                double metric = (double)maxWidth / levels;
                
                // candidateMetrics is an ordinary Dictionary, so the parallel workers write into
                // it one at a time under its lock.
                lock (candidateMetrics)
                {
                    candidateMetrics[start] = metric;
                }
            });
        }
        else
        {
            // المعالجة التسلسلية
            foreach (int start in minDegreeNodes)
            {
                var (levels, maxWidth) = ComputeBFSMetrics(start, adj);
                // The metric is the widest level divided by the number of levels, and lower is
                // preferred, which favours long, narrow level structures. Example: in a chain
                // 1-2-3-4, joints 1 and 4 each give 4 levels of width 1, a metric of 0.25 for
                // both.
                candidateMetrics[start] = (double)maxWidth / levels;
            }
        }
        
        // 4. اختيار العقدة ذات أدنى قيمة للمقياس
        int bestStart = candidateMetrics.OrderBy(kvp => kvp.Value)
                                       .First().Key;
        
        // OrderBy is a stable sort, so on equal metrics the candidate enumerated first is chosen.
        return bestStart;
    }
    
    /// <summary>
    /// حساب معايير BFS: عدد المستويات وأقصى عرض
    /// </summary>
    private (int levels, int maxWidth) ComputeBFSMetrics(int start, 
        Dictionary<int, HashSet<int>> adj)
    {
        var visited = new HashSet<int> { start };
        var currentLevel = new HashSet<int> { start };
        // The count includes the start level itself. Every candidate has at least one neighbour,
        // so levels is at least 2 and the division by levels never divides by zero.
        int levels = 1;
        int maxWidth = 1;
        
        while (currentLevel.Count > 0)
        {
            var nextLevel = new HashSet<int>();
            
            foreach (int node in currentLevel)
            {
                foreach (int neighbor in adj[node])
                {
                    // visited.Add returns false for a joint already seen, so each joint enters at
                    // most one level. The loop ends when a level finds nothing new.
                    if (visited.Add(neighbor))
                    {
                        nextLevel.Add(neighbor);
                    }
                }
            }
            
            if (nextLevel.Count > 0)
            {
                levels++;
                maxWidth = Math.Max(maxWidth, nextLevel.Count);
            }
            
            currentLevel = nextLevel;
        }
        
        return (levels, maxWidth);
    }
    
    /// <summary>
    /// تنفيذ BFS مع إعطاء أولوية للعقد ذات درجة أقل
    /// </summary>
    private List<int> PerformBFSOrdering(int start, Dictionary<int, HashSet<int>> adj)
    {
        // The start joint is marked and recorded before the loop so that no neighbour can add it
        // again.
        var visited = new HashSet<int> { start };
        var order = new List<int> { start };
        var queue = new Queue<int>();
        queue.Enqueue(start);
        
        while (queue.Count > 0)
        {
            int current = queue.Dequeue();
            
            // مرتبة الجيران حسب:
            // 1. غير المزارين
            // 2. درجة أقل
            var neighbors = adj[current]
                .Where(n => !visited.Contains(n))
                .OrderBy(n => adj[n].Count)  // الأولوية لدرجة أقل
                .ToList();
            
            // Neighbours come sorted by their total degree, ascending, so among the children of
            // one joint the least connected gets the earlier position.
            foreach (int neighbor in neighbors)
            {
                // visited.Add both tests and marks the joint, so a joint found here is queued and
                // numbered only once.
                if (visited.Add(neighbor))
                {
                    queue.Enqueue(neighbor);
                    order.Add(neighbor);
                }
            }
        }
        
        // التعامل مع العقد المنفصلة (إن وجدت)
        for (int i = 1; i <= _jointNumber; i++)
        {
            // Joints the walk never reached, whether in another component or outside every
            // element, are appended in plain index order without a walk of their own.
            if (!visited.Contains(i))
            {
                visited.Add(i);
                order.Add(i);
            }
        }
        
        return order;
    }
    
    /// <summary>
    /// تعيين أرقام الترتيب النهائية
    /// </summary>
    private void AssignJointOrder(List<int> order)
    {
        // The list must hold each joint exactly once. A count that differs from _jointNumber means
        // a joint was lost or repeated.
        if (order.Count != _jointNumber)
            throw new InvalidOperationException(
                $"عدد العقد المرتبة ({order.Count}) لا يتطابق مع عدد العقد الكلي ({_jointNumber})");
        
        for (int i = 0; i < order.Count; i++)
        {
            // Position i becomes number i + 1. Example: order [3, 1, 2] sets _jointOrder[3] = 1,
            // _jointOrder[1] = 2 and _jointOrder[2] = 3.
            _jointOrder[order[i]] = i + 1;
        }
    }
    
    /// <summary>
    /// دالة مساعدة للتحقق مما إذا كانت عقدتان متصلتين
    /// </summary>
    private bool AreJointsConnected(int joint1, int joint2)
    {
        // A joint is never counted as connected to itself.
        if (joint1 == joint2)
            return false;
            
        // التحقق من العناصر الإطارية
        for (int i = 0; i < _frameNumber; i++)
        {
            if (_frameElements[i] == null) continue;
            
            if ((_frameElements[i].FirstJoint == joint1 && _frameElements[i].SecondJoint == joint2) ||
                (_frameElements[i].FirstJoint == joint2 && _frameElements[i].SecondJoint == joint1))
            {
                return true;
            }
        }
        
        // التحقق من العناصر السطحية
        for (int i = 0; i < _shellNumber; i++)
        {
            int node1 = _elementJoints[i + 1, 1];
            int node2 = _elementJoints[i + 1, 2];
            int node3 = _elementJoints[i + 1, 3];
            int node4 = _elementJoints[i + 1, 4];
            
            // These are the same four perimeter sides used when the neighbour sets are built, each
            // tested in both directions.
            if ((node1 == joint1 && node2 == joint2) || (node2 == joint1 && node1 == joint2) ||
                (node2 == joint1 && node3 == joint2) || (node3 == joint1 && node2 == joint2) ||
                (node3 == joint1 && node4 == joint2) || (node4 == joint1 && node3 == joint2) ||
                (node4 == joint1 && node1 == joint2) || (node1 == joint1 && node4 == joint2))
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// التحقق من صحة المدخلات
    /// </summary>
    private void ValidateInputs()
    {
        if (_jointNumber <= 0)
            throw new ArgumentException("يجب أن يكون عدد العقد أكبر من صفر", nameof(_jointNumber));
            
        if (_frameNumber < 0)
            throw new ArgumentException("لا يمكن أن يكون عدد عناصر الإطار سالباً", nameof(_frameNumber));
            
        if (_shellNumber < 0)
            throw new ArgumentException("لا يمكن أن يكون عدد عناصر السطح سالباً", nameof(_shellNumber));
            
        // The frame array must match the count exactly, because the loops index it from 0 up to
        // _frameNumber - 1.
        if (_frameElements.Length != _frameNumber)
            throw new ArgumentException("حجم مصفوفة عناصر الإطار لا يتطابق مع العدد المحدد");
            
        // The shell table needs one row per shell plus row 0, and columns 0 to 4. The check is
        // skipped when there are no shells.
        if (_shellNumber > 0 && (_elementJoints.GetLength(0) < _shellNumber + 1 || 
                                _elementJoints.GetLength(1) < 5))
            throw new ArgumentException("مصفوفة عناصر السطح غير صحيحة");
    }
    
    /// <summary>
    /// التحقق من صحة نتيجة الترتيب
    /// </summary>
    private void ValidateOrderingResult()
    {
        var uniqueNumbers = new HashSet<int>();
        
        for (int i = 1; i <= _jointNumber; i++)
        {
            // Every number must fall in 1.._jointNumber. Together with the duplicate test below,
            // this makes the numbering a permutation of the joints.
            if (_jointOrder[i] < 1 || _jointOrder[i] > _jointNumber)
                throw new InvalidOperationException(
                    $"الترتيب غير صحيح للعقدة {i}: {_jointOrder[i]}");
            
            if (!uniqueNumbers.Add(_jointOrder[i]))
                throw new InvalidOperationException(
                    $"ترقيم مكرر: {_jointOrder[i]}");
        }
        
        if (uniqueNumbers.Count != _jointNumber)
            throw new InvalidOperationException("عدد العقد المرقمة لا يتطابق مع العدد الكلي");
    }
    
    /// <summary>
    /// طريقة مساعدة لحساب عرض النطاق الإجمالي
    /// </summary>
    public BandwidthStatistics CalculateBandwidthStatistics()
    {
        var stats = new BandwidthStatistics();
        int totalBandwidth = 0;
        int pairsCount = 0;
        
        for (int i = 1; i <= _jointNumber; i++)
        {
            // j starts above i, so each connected pair is counted once. Example: a chain 1-2-3
            // numbered 1, 2, 3 gives two pairs at distance 1, a total of 2, an average of 1.0 and
            // a maximum of 1.
            for (int j = i + 1; j <= _jointNumber; j++)
            {
                if (AreJointsConnected(i, j))
                {
                    int distance = Math.Abs(_jointOrder[i] - _jointOrder[j]);
                    totalBandwidth += distance;
                    pairsCount++;
                    stats.MaxBandwidth = Math.Max(stats.MaxBandwidth, distance);
                }
            }
        }
        
        // With no connected pairs, the average is reported as 0 instead of dividing by zero.
        stats.AverageBandwidth = pairsCount > 0 ? (double)totalBandwidth / pairsCount : 0;
        stats.ConnectedPairs = pairsCount;
        
        return stats;
    }
    
    #endregion
}

// هياكل مساعدة
public struct BandwidthStatistics
{
    /// <summary>
    /// As a struct property this starts at 0, which is the starting value the Math.Max calls
    /// compare against.
    /// </summary>
    public int MaxBandwidth { get; set; }
    public double AverageBandwidth { get; set; }
    public int ConnectedPairs { get; set; }
    
    public override string ToString()
    {
        return $"عرض النطاق الأقصى: {MaxBandwidth}, " +
               $"متوسط عرض النطاق: {AverageBandwidth:F2}, " +
               $"عدد الأزواج المتصلة: {ConnectedPairs}";
    }
}

/// <summary>
/// Only the two end joints are read by the optimizer. Both must lie between 1 and the joint count,
/// or reordering fails.
/// </summary>
public class FrameOptimizer
{
    public int FirstJoint { get; set; }
    public int SecondJoint { get; set; }
    
    public FrameOptimizer(int firstJoint, int secondJoint)
    {
        FirstJoint = firstJoint;
        SecondJoint = secondJoint;
    }
}
}
