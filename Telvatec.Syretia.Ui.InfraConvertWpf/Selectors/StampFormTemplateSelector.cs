/*
 * Chooses the template for a stamp's shape from application-wide resources, based on the form
 * selected on the stamp view model. Each listed StampFormEnum value maps to one fixed resource
 * key. An item that is not a StampTemplateViewModel gets no template.
 */
using System;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Telvatec.Syretia.Ui.ViewModels;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Selectors
{
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2101:MethodMustNotContainMoreLinesThan", Justification = "Exception")]
    public class StampFormTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object value, DependencyObject container)
        {
            StampTemplateViewModel vm = value as StampTemplateViewModel;
            if (vm == null)
                return null;
            // SelectedForm is cast to StampFormEnum, so a value outside the listed cases falls to
            // the default and returns null.
            switch ((StampFormEnum)vm.SelectedForm)
            {
                // The lookup searches from Application.Current rather than from the container. The
                // as cast gives null when the key is missing or holds something other than a
                // DataTemplate.
                case StampFormEnum.VdaForm: return Application.Current.TryFindResource("StampFormVda") as DataTemplate;
                case StampFormEnum.CircleForm: return Application.Current.TryFindResource("StampFormCircle") as DataTemplate;
                case StampFormEnum.TriangleForm: return Application.Current.TryFindResource("StampFormTriangle") as DataTemplate;
                case StampFormEnum.SquareForm: return Application.Current.TryFindResource("StampFormSquare") as DataTemplate;
                case StampFormEnum.RhombusForm: return Application.Current.TryFindResource("StampFormRhombus") as DataTemplate;
                case StampFormEnum.HexagonForm: return Application.Current.TryFindResource("StampFormHexagon") as DataTemplate;
                case StampFormEnum.TriangleInCircleForm: return Application.Current.TryFindResource("StampFormTriangleInCircle") as DataTemplate;
                default: return null;
            }
        }
    }
}
