/*
 * Tells AvalonDock where new tool panes go. Returning true means the anchorable was placed here;
 * false leaves placement to AvalonDock's default. Characteristic details join the last pane of the
 * first anchorable pane group. The compare tool docks next to the document area. Everything else
 * joins the pane that holds the project explorer or a similar tool. Documents are never handled
 * here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AvalonDock.Layout;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.ViewModels;
using Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf;

internal class LayoutInitializer : ILayoutUpdateStrategy
{
	public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow,
		ILayoutContainer destinationContainer)
	{
		// Anchorables headed for a floating window are left to the default placement.
		if (destinationContainer?.FindParent<LayoutFloatingWindow>() != null)
		{
			return false;
		}

		var decendents = layout?.Descendents()?.WhereNotNull().ToList();
		if (decendents == null)
		{
			return false;
		}

		switch (anchorableToShow?.Content)
		{
			case CharacteristicDetailsViewModel _:
				var anchorablepanegroup = decendents.OfType<LayoutAnchorablePaneGroup>().FirstOrDefault();
				if (anchorablepanegroup == null)
				{
					return false;
				}

				if (anchorablepanegroup.Children.LastOrDefault() is not LayoutAnchorablePane pane)
				{
					return false;
				}

				pane.Children.Add(anchorableToShow);
				return true;

			case CompareToolViewModel _:
				// Climb from the first document pane to its pane group when it has one, then two
				// parents up to the panel that takes the compare pane.
				var doc = decendents.OfType<LayoutDocumentPane>().FirstOrDefault() as LayoutElement;
				if (doc?.Parent is LayoutDocumentPaneGroup ldpg)
				{
					doc = ldpg;
				}

				var targetPanel = doc?.Parent?.Parent as LayoutPanel;

				if (targetPanel == null)
				{
					return false;
				}

				// try to find existing anchorable panel
				LayoutAnchorablePane panel = targetPanel.Children.OfType<LayoutAnchorablePane>().FirstOrDefault();
				if (panel != null)
				{
					panel.Children.Add(anchorableToShow);
					// A reused pane whose height is below 100, for example 50, is raised to 300; a
					// taller pane keeps its height.
					if (panel.DockHeight.Value < 100.0)
						panel.DockHeight = new GridLength(300);
				}
				else
				{
					// create panel
					targetPanel.Children.Add(new LayoutAnchorablePane(anchorableToShow) { DockHeight = new GridLength(300) });
				}

				return true;

			default:
				{
					// Add to project pane
					LayoutAnchorablePane projectsPane =
						FindProjectPane(decendents.OfType<LayoutAnchorablePane>().ToList());

					if (projectsPane == null)
					{
						return false;
					}

					projectsPane.Children?.Add(anchorableToShow);
					return true;
				}
		}
	}

	private LayoutAnchorablePane FindProjectPane(ICollection<LayoutAnchorablePane> decendents)
	{
		// Returns the first pane with any child whose content is one of these four tool view
		// models. It is null when there is none, so placement falls back to the default.
		return decendents.FirstOrDefault(d => d.Children.Any(c => c.Content is ProjectExplorerViewModel or CadTreeToolViewModel or
			CharacteristicListViewModel or CommandPromptToolViewModel));
	}

	public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
	{
		// Set width to 500px
		if (anchorableShown.Content is ProjectExplorerViewModel)
		{
			if (anchorableShown.Parent is LayoutAnchorablePane pane)
				pane.DockWidth = new System.Windows.GridLength(500);
		}
	}

	public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow,
		ILayoutContainer destinationContainer)
	{
		return false;
	}

	public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
	{
	}
}
