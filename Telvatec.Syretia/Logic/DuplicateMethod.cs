/*
 * Chooses how ICharacteristicLogic.Duplicate copies the given characteristics.
 */
namespace Telvatec.Syretia.Logic
{
    public enum DuplicateMethod
    {
        SourceDuplicate = 0,
        ReStamp = 1,
    }
}
