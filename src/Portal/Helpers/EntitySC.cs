namespace Portal.Helpers
{
    /// <summary>
    /// Search criteria of a grid: the page asked for, its size and sort, and the totals found.
    /// </summary>
    public class EntitySC
    {
        public EntitySC()
        {
            PageIndex = 1;
            RowsPerPage = 10;
            SortColumn = "";
        }

        public long PageIndex { get; set; }
        public int RowsPerPage { get; set; }
        public long TotalRowCount { get; set; }
        public long TotalPages
        {
            get { return RowsPerPage > 0 ? (TotalRowCount + RowsPerPage - 1) / RowsPerPage : 1; }
        }
        public bool SortAsc { get; set; }
        public string SortColumn { get; set; }
    }
}
