namespace PrintService.JSON
{
    /// <summary>
    /// The JObject type.
    /// </summary>
    public enum JObjectKind
    {
        /// <summary>
        /// The order of these members sets their numeric values, so moving one changes any stored
        /// or compared number.
        /// </summary>
        Object,
        Array,
        String,
        Number,
        Boolean,
        Null
    }

    /// <summary>
    /// Describes the size of a floating point number.
    /// </summary>
    public enum FloatSize
    {
        /// <summary>
        /// 64-bit
        /// </summary>
        Double,
        /// <summary>
        /// 32-bit
        /// </summary>
        Single
    }
}
