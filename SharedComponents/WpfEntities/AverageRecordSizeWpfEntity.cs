/*
 * Holds byte-size totals for insert, update and other record work. The values can be summed with +
 * or scaled in place; the + operator returns a new object and leaves both operands unchanged, so
 * totals and averages can be derived across records.
 */
namespace SharedComponents.WpfEntities
{
    public class AverageRecordSizeWpfEntity : Base.BaseWpfEntity
    {
        public AverageRecordSizeWpfEntity() : this(0, 0)
        {

        }

        public AverageRecordSizeWpfEntity(long insertSize) : this(insertSize, 0)
        {

        }

        public AverageRecordSizeWpfEntity(long insertSize, long updateSize)
        {
            InsertSize = insertSize;
            UpdateSize = updateSize;
        }

        public static AverageRecordSizeWpfEntity operator +(AverageRecordSizeWpfEntity x, AverageRecordSizeWpfEntity y) =>
            new AverageRecordSizeWpfEntity() 
            {
                OtherSize = x.OtherSize + y.OtherSize,
                InsertSize = x.InsertSize + y.InsertSize,
                UpdateSize = x.UpdateSize + y.UpdateSize
            };

        public long OtherSize { get; set; }
        public long InsertSize { get; set; }
        public long UpdateSize { get; set; }

        /// <summary>
        /// Mutates this instance. Products that exceed the long range follow the project's
        /// overflow-checking setting.
        /// </summary>
        public void MultiplyAll(int multiplyBy)
        {
            OtherSize *= multiplyBy;
            InsertSize *= multiplyBy;
            UpdateSize *= multiplyBy;
        }

        /// <summary>
        /// Uses integer division, so results truncate: 7 / 2 gives 3. A divisor of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public void DivideAll(int divideBy)
        {
            OtherSize /= divideBy;
            InsertSize /= divideBy;
            UpdateSize /= divideBy;
        }
    }
}
