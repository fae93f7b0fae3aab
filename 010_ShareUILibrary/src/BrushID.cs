namespace ShareUILibrary
{
    /// <summary>
    /// Brushes ResourceManager hands out. GetCapacityBrush counts on PowerCapacity_10 to
    /// PowerCapacity_100 being the values 1 to 6, in this order.
    /// </summary>
    public enum BrushID
    {
        PowerCapacity_10 = 1,
        PowerCapacity_30,
        PowerCapacity_50,
        PowerCapacity_70,
        PowerCapacity_90,
        PowerCapacity_100,
        SearchHightLight,
        CapacityChartLabel
    }
}
