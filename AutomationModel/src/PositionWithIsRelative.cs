using WELRORA.CondorSigma;

namespace AutomationModel
{
    /// <summary>
    /// A position during the backward walk that computes where a step moves: relative positions
    /// still need an earlier absolute one, and IsChanged tells whether a step set the position.
    /// </summary>
    public class PositionWithIsRelative
    {
        /// <summary>
        /// The height found by the most recently calculated detect-surface step.
        /// </summary>
        public static double? DetectedZHeight { get; set; }

        /// <summary>
        /// A zero offset that is relative and unchanged, the start of a walk.
        /// </summary>
        public PositionWithIsRelative()
        {
            Position = new Position();
            IsRelative = true;
        }

        public PositionWithIsRelative(PositionWithIsRelative original)
        {
            Position = original.Position == null ? null : new Position(original.Position);
            IsRelative = original.IsRelative;
            IsChanged = original.IsChanged;
        }

        /// <summary>
        /// A position set by a step, so it counts as changed.
        /// </summary>
        public PositionWithIsRelative(Position position, bool isRelative) : this(position, isRelative, true)
        {
        }

        public PositionWithIsRelative(Position position, bool isRelative, bool isChanged)
        {
            Position = position == null ? null : new Position(position);
            IsRelative = isRelative;
            IsChanged = isChanged;
        }

        public Position Position { get; set; }

        public bool IsRelative { get; set; }

        public bool IsChanged { get; set; }

        /// <summary>
        /// Sums both positions; the result is relative only when both are. A missing position
        /// counts as zero. Example: a relative (1, 0, 0, 0) added to an absolute (10, 5, 2, 0)
        /// gives the absolute (11, 5, 2, 0). Null when either argument is null.
        /// </summary>
        public static PositionWithIsRelative Add(PositionWithIsRelative first, PositionWithIsRelative second, bool isChanged)
        {
            if (first == null || second == null)
            {
                return null;
            }
            Position position;
            if (first.Position == null)
            {
                position = second.Position == null ? new Position() : new Position(second.Position);
            }
            else if (second.Position == null)
            {
                position = new Position(first.Position);
            }
            else
            {
                position = Position.Add(first.Position, second.Position);
            }
            return new PositionWithIsRelative(position, first.IsRelative && second.IsRelative, isChanged);
        }
    }
}
