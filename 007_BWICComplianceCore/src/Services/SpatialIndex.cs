using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services;

/// <summary>
/// A uniform-grid index over axis-aligned bounding boxes, for finding which
/// items lie within a margin of a query box without testing every item.
/// </summary>
/// <typeparam name="T">The indexed item type.</typeparam>
/// <remarks>
/// <para>
/// Item boxes are registered in every grid cell they overlap at build time,
/// so a query need only visit the cells its own margin-expanded box
/// overlaps.
/// </para>
/// <para>
/// A grid too coarse means long candidate runs, a grid too fine means every
/// query walks many empty cells. The default cell size is twice the median
/// indexed box diagonal, clamped to a 0.5-20 m range, and 2 m when there is
/// nothing to index. A caller can pass its own size instead.
/// </para>
/// <para>
/// Queries only ever return items; the caller supplies its own exact test,
/// so the index never decides a compliance question.
/// </para>
/// </remarks>
public sealed class SpatialIndex<T>
{
    /// <summary>
    /// Each cell holds item indices into _items and _boxes, which are kept in step.
    /// </summary>
    private readonly Dictionary<CellKey, List<int>> _cells;
    private readonly List<T> _items;
    private readonly List<Box3> _boxes;
    private readonly double _cellSizeMm;

    private SpatialIndex(double cellSizeMm)
    {
        _cellSizeMm = cellSizeMm;
        _cells = new Dictionary<CellKey, List<int>>();
        _items = new List<T>();
        _boxes = new List<Box3>();
    }

    /// <summary>
    /// Gets the grid cell size, millimetres, for tests and diagnostics.
    /// </summary>
    public double CellSizeMillimetres => _cellSizeMm;

    /// <summary>
    /// Gets the number of indexed items.
    /// </summary>
    public int Count => _items.Count;

    /// <summary>
    /// Gets the number of grid cells actually occupied by at least one item.
    /// </summary>
    public int OccupiedCellCount => _cells.Count;

    /// <summary>
    /// Builds an index over the items and their bounding boxes.
    /// </summary>
    /// <param name="items">The items to index; order is preserved.</param>
    /// <param name="boxOf">Returns an item's bounding box in millimetres.
    /// </param>
    /// <param name="cellSizeMillimetres">Explicit grid cell size; null selects
    /// a size adapted to the data.</param>
    public static SpatialIndex<T> Build(
        IReadOnlyList<T> items,
        Func<T, Box3> boxOf,
        double? cellSizeMillimetres = null)
    {
        if (items == null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        if (boxOf == null)
        {
            throw new ArgumentNullException(nameof(boxOf));
        }

        // Boxes are gathered first because the cell size depends on all of them before any
        // insertion.
        var boxes = new List<Box3>(items.Count);
        for (int item = 0; item < items.Count; item++)
        {
            boxes.Add(boxOf(items[item]));
        }

        // An explicit size is used as given; zero or a negative size is not guarded here.
        var index = new SpatialIndex<T>(
            cellSizeMillimetres ?? ChooseCellSize(boxes));

        for (int item = 0; item < items.Count; item++)
        {
            index._items.Add(items[item]);
            index._boxes.Add(boxes[item]);
            // An item spanning several cells is listed in each, which Query undoes with its seen
            // set.
            index.InsertIntoCells(item, boxes[item]);
        }

        return index;
    }

    /// <summary>
    /// Returns the indexed items whose bounding box comes within
    /// <paramref name="margin"/> of <paramref name="queryBox"/> on every
    /// axis, each item reported once even when it occupies several cells.
    /// </summary>
    public IReadOnlyList<T> Query(Box3 queryBox, Length margin)
    {
        var seen = new HashSet<int>();
        var results = new List<T>();
        double marginMm = margin.Millimetres;

        // The query box is widened by the margin on every side, so cells within reach of it are
        // also visited.
        Box3 expanded = new Box3(
            new Point3(
                queryBox.Min.X - marginMm,
                queryBox.Min.Y - marginMm,
                queryBox.Min.Z - marginMm),
            new Point3(
                queryBox.Max.X + marginMm,
                queryBox.Max.Y + marginMm,
                queryBox.Max.Z + marginMm));

        foreach (CellKey cell in CellsFor(expanded))
        {
            if (!_cells.TryGetValue(cell, out List<int>? members))
            {
                continue;
            }

            foreach (int member in members)
            {
                // Set before the exact test, so an item rejected once is not retested in another
                // cell.
                if (!seen.Add(member))
                {
                    continue;
                }

                // Cells are only candidates; the box test decides membership.
                if (!_boxes[member].Intersects(queryBox, margin))
                {
                    continue;
                }

                results.Add(_items[member]);
            }
        }

        return results;
    }

    private static double ChooseCellSize(IReadOnlyList<Box3> boxes)
    {
        const double Fallback = 2000d;
        const double Minimum = 500d;
        const double Maximum = 20000d;

        if (boxes.Count == 0)
        {
            return Fallback;
        }

        // Twice the median box diagonal suits the data's own scale: a
        // typical box spans only a few cells.
        var diagonals = new List<double>(boxes.Count);
        foreach (Box3 box in boxes)
        {
            double dx = box.Max.X - box.Min.X;
            double dy = box.Max.Y - box.Min.Y;
            double dz = box.Max.Z - box.Min.Z;
            diagonals.Add(Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz)));
        }

        diagonals.Sort();
        // Upper median: with four diagonals the third smallest is taken.
        double twiceMedianDiagonal = diagonals[diagonals.Count / 2] * 2d;

        // Example: a median diagonal of 1500 mm doubles to 3000 mm; 100 mm would clamp up to 500
        // mm.
        return Math.Max(Minimum, Math.Min(twiceMedianDiagonal, Maximum));
    }

    private void InsertIntoCells(int itemIndex, Box3 box)
    {
        foreach (CellKey cell in CellsFor(box))
        {
            if (!_cells.TryGetValue(cell, out List<int>? members))
            {
                members = new List<int>();
                _cells[cell] = members;
            }

            members.Add(itemIndex);
        }
    }

    /// <summary>
    /// Enumerates every grid cell a box overlaps.
    /// </summary>
    private IEnumerable<CellKey> CellsFor(Box3 box)
    {
        // A box with a huge extent yields a huge cell range, so a vast box or margin makes loops
        // long.
        int minX = CellOrdinate(box.Min.X);
        int minY = CellOrdinate(box.Min.Y);
        int minZ = CellOrdinate(box.Min.Z);
        int maxX = CellOrdinate(box.Max.X);
        int maxY = CellOrdinate(box.Max.Y);
        int maxZ = CellOrdinate(box.Max.Z);

        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                for (int z = minZ; z <= maxZ; z++)
                {
                    yield return new CellKey(x, y, z);
                }
            }
        }
    }

    private int CellOrdinate(double millimetres)
    {
        // Floor, not truncation, so -1 mm falls in cell -1 rather than sharing cell 0 with +1 mm.
        return (int)Math.Floor(millimetres / _cellSizeMm);
    }

    private readonly struct CellKey : IEquatable<CellKey>
    {
        private readonly int _x;
        private readonly int _y;
        private readonly int _z;

        public CellKey(int x, int y, int z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public bool Equals(CellKey other)
        {
            return _x == other._x && _y == other._y && _z == other._z;
        }

        public override bool Equals(object? obj)
        {
            return obj is CellKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked so the multiply wraps instead of throwing in a checked build.
                int hash = _x;
                hash = (hash * 397) ^ _y;
                hash = (hash * 397) ^ _z;
                return hash;
            }
        }
    }
}
