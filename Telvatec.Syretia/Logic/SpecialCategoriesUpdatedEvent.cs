/*
 * Has no state: receivers learn only that the event was raised.
 */
namespace Telvatec.Syretia.Logic
{
  public class SpecialCategoriesUpdatedEvent
  {
    public SpecialCategoriesUpdatedEvent()
    {

    }
  }
}
