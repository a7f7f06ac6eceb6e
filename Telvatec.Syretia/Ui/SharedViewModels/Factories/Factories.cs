// The namespace of the shared view-model factories, imported by the project explorer's view
// models; it holds no type of its own.
namespace Telvatec.Syretia.Ui.SharedViewModels.Factories
{
}
