namespace fennevia.AFM.Myob
{
  /// <summary>
  /// One month's total of a chart: the year, the month and the month's total
  /// </summary>
  public class MonthTotal<TYear, TMonth, TTotal>
  {
    /// <summary>
    /// Immutable once built, because all setters are private.
    /// </summary>
    public MonthTotal(TYear year, TMonth month, TTotal total)
    {
      this.Year = year;
      this.Month = month;
      this.Total = total;
    }

    public TYear Year { get; private set; }
    public TMonth Month { get; private set; }
    public TTotal Total { get; private set; }
  }
}
