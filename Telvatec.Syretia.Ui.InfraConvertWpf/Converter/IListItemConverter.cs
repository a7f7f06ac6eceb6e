/*
 * Converts list items from a master list to a target list, and back again.
 */
namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{
	public interface IListItemConverter
	{
		object Convert(object masterListItem);

		object ConvertBack(object targetListItem);
	}
}
