/*
 * Maps each docking-pane view model to one of the DataTemplate properties set on the selector.
 * SelectTemplate tests the item against a fixed series of view model types and returns the
 * template of the first match. Items that match none, including null, go to the base
 * DataTemplateSelector.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Telvatec.Syretia.Ui.ViewModels;
using Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Selectors
{
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2101:MethodMustNotContainMoreLinesThan", Justification = "Exception")]
    public class PanesTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template property is supplied from outside. If one is left unset, the matching pane
        /// gets null from SelectTemplate.
        /// </summary>
        public DataTemplate CharacteristicListTemplate { get; set; }

        public DataTemplate CharacteristicDetailTemplate { get; set; }

        public DataTemplate CadTableListTemplate { get; set; }

        public DataTemplate CharacteristicTableToolTemplate { get; set; }

        public DataTemplate CommandPromptToolTemplate { get; set; }

        public DataTemplate CadTreeToolTemplate { get; set; }

        public DataTemplate CadDocumentVersionTemplate { get; set; }

        public DataTemplate CompareToolTemplate { get; set; }

        public DataTemplate StartPageViewTemplate { get; set; }

        public DataTemplate RecentFilesViewTemplate { get; set; }

        public DataTemplate ProjectExplorerToolTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The type checks run in order. An item whose class derives from several of the listed
            // view model types gets the template of the earliest check.
            if (item is CharacteristicListViewModel)
                return CharacteristicListTemplate;

            if (item is CharacteristicDetailsViewModel)
                return CharacteristicDetailTemplate;

            if (item is CommandPromptToolViewModel)
                return CommandPromptToolTemplate;

            if (item is CadTreeToolViewModel)
                return CadTreeToolTemplate;

            if (item is DocumentVersionViewModel)
                return CadDocumentVersionTemplate;

            if (item is CompareToolViewModel)
                return CompareToolTemplate;

            if (item is StartPageViewModel)
                return StartPageViewTemplate;

            if (item is ProjectExplorerViewModel)
                return ProjectExplorerToolTemplate;

            return base.SelectTemplate(item, container);
        }
    }
}
