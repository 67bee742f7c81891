namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Data type of a column or dictionary: the SQL Server type names (DbInformationDal parses the names
    /// INFORMATION_SCHEMA reports, ignoring case) and the kinds the program adds to them
    /// </summary>
    public enum ColumnDataType
    {
        /// <summary>
        /// Unknown is 0, the default of an unset value.
        /// </summary>
        Unknown,
        BigInt,
        Binary,
        Bit,
        Char,
        Date,
        DateTime,
        DateTime2,
        DateTimeOffset,
        Decimal,
        Float,
        Geography,
        Geometry,
        HierarchyId,
        Image,
        Int,
        Json,
        Money,
        NChar,
        NText,
        Numeric,
        NVarChar,
        Real,
        SmallDateTime,
        SmallInt,
        SmallMoney,
        Sql_Variant,
        Text,
        Time,
        TimeStamp,
        TinyInt,
        UniqueIdentifier,
        VarBinary,
        VarChar,
        Xml,
        /// <summary>
        /// Members are numbered in declared order. Inserting one shifts the value of every member
        /// after it.
        /// </summary>
        VarcharMax,
        NVarcharMax,
        VarbinaryMax,
        FilestreamGeography,
        FilestreamGeometry,
        Udtt,
        Integer,
        Number,
        FileContent,
        ByteArrayDataAsString,
        ByteArrayDataAsPath
    }
}
