/*
 * Payload-free marker type; only its type carries meaning to receivers.
 */
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class CharacteristicListForceFullRebuildEvent 
  {
  }
}
