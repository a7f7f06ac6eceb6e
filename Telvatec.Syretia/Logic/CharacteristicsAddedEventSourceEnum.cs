/*
 * Identifies which logic component added characteristics; each value is a fixed integer.
 */
namespace Telvatec.Syretia.Logic
{
    public enum CharacteristicsAddedEventSourceEnum
    {
        CharacteristicLogic = 0,
        CompareLogic = 1,
        DataAnalyzer = 2,
        Import = 3,
    }
}
