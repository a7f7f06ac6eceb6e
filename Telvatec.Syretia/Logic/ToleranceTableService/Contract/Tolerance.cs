namespace Telvatec.Syretia.Logic.ToleranceTableService.Contract
{
    /// <summary>
    /// Lower and upper deviation from the nominal value; null where the source gives none.
    /// </summary>
    public class Tolerance
    {
        public Tolerance(decimal? lower, decimal? upper)
        {
            Lower = lower;
            Upper = upper;
        }

        public decimal? Lower { get; }

        public decimal? Upper { get; }
    }
}
