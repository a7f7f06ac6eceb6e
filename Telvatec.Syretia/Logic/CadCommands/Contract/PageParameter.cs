namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Paper size and margins for one page. The defaults give a portrait A4 sheet with zero
	/// margins.
	/// </summary>
	public class PageParameter
	{
		public PageParameter()
		{
			// 210 by 297 matches A4 in millimetres.
			PaperWidth = 210;
			PaperHeight = 297;
			LeftMargin = 0;
			RightMargin = 0;
			TopMargin = 0;
			BottomMargin = 0;
		}
		/// <summary>
		/// Ширина бумаги
		/// </summary>
		public double PaperWidth { set; get; }

		/// <summary>
		/// Высота бумаги
		/// </summary>
		public double PaperHeight { set; get; }

		/// <summary>
		/// Ширина левого поля
		/// </summary>
		public double LeftMargin { set; get; }

		/// <summary>
		/// Ширина правого поля
		/// </summary>
		public double RightMargin { set; get; }

		/// <summary>
		/// Ширина верхнего поля
		/// </summary>
		public double TopMargin { set; get; }

		/// <summary>
		/// Ширина нижнего поля
		/// </summary>
		public double BottomMargin { set; get; }
	}
}
