/*
 * Keeps an in-memory list of selected characteristics for each document version, keyed by the
 * version's Id, and guards every change with one semaphore. SetSelection, SetSelected and
 * ResetSelection update a list and then publish a SelectedCharacteristicsChangedEvent. The service
 * subscribes to that same event and answers it by loading the version's CAD stamps from the
 * database. It then highlights the stamp handles that match the selection, or clears the
 * "SelectedStamps" set. Closing a project drops every stored selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Events;
using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic
{
  public class SelectionService : ISubscriber<ProjectClosedEvent>, ISubscriber<SelectedCharacteristicsChangedEvent>
  {
    private readonly ILogging _logger;
    private readonly IEventAggregator _eventAggregator;
    private readonly DatabaseContextProxy _databaseContextProxy;
    private readonly ICadCommandsScoper _cadCommandsScoper;
    /// <summary>
    /// A count of 1 with a maximum of 1 makes this a non-reentrant mutex. Code that holds it calls
    /// only helpers that don't take it again.
    /// </summary>
    private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Lists are created lazily by Selection, one per DocumentVersion.Id.
    /// </summary>
    private readonly Dictionary<Guid, List<Characteristic>> _selections = new Dictionary<Guid, List<Characteristic>>();
    private IEqualityComparer<Characteristic> IdComparer { get; } = new CharacteristicByIdComparer();

    public SelectionService(ILogging logger, IEventAggregator eventAggregator, DatabaseContextProxy databaseContextProxy,
      ICadCommandsScoper cadCommandsScoper)
    {
      _logger = logger;
      _eventAggregator = eventAggregator;
      _databaseContextProxy = databaseContextProxy;
      _cadCommandsScoper = cadCommandsScoper;
      // Because it subscribes to itself, events that this service publishes, including
      // SelectedCharacteristicsChangedEvent, come back to its own OnEventHandler.
      eventAggregator.SubscribeEvent(this);
    }

    /// <summary>
    /// Creates and stores an empty list on first access, so even a read adds a key. Callers must
    /// hold _lock.
    /// </summary>
    private List<Characteristic> Selection(DocumentVersion documentVersion)
    {
      if (!_selections.ContainsKey(documentVersion.Id))
      {
        _selections[documentVersion.Id] = new List<Characteristic>();
      }

      return _selections[documentVersion.Id];
    }

    public void OnEventHandler(ProjectClosedEvent e)
    {
      _selections.Clear();
    }

    public ICollection<Characteristic> GetSelected(DocumentVersion documentVersion)
    {
      _logger.Trace();
      _lock.Wait();
      try
      {
        // The key check lets an unknown or null version return a new empty list without adding an
        // entry. ToList returns a copy, so callers can't change the stored list.
        if (_selections.ContainsKey(documentVersion?.Id ?? Guid.Empty))
        {
          return Selection(documentVersion).ToList();
        }

        return new List<Characteristic>();
      }
      finally
      {
        _lock.Release();
      }
    }

    public void SetSelection(DocumentVersion documentVersion, ICollection<Characteristic> selection)
    {
      _logger.Trace();
      if (documentVersion == null || selection == null || documentVersion.Id.Equals(Guid.Empty))
      {
        return;
      }

      _lock.Wait();
      try
      {
        var currentSelection = Selection(documentVersion);
        // Computes the difference in both directions. For a current {A,B} and a new {B,C}, remove
        // is [A] and add is [C], which leaves {B,C}. When both are empty, no event is published.
        var remove = currentSelection.Except(selection, IdComparer).ToArray();
        var add = selection.Except(currentSelection, IdComparer).ToArray();
        if (!remove.Any() && !add.Any())
        {
          return;
        }

        foreach (var characteristic in remove)
        {
          currentSelection.Remove(characteristic);
        }

        currentSelection.AddRange(add);
      }
      finally
      {
        _lock.Release();
      }

      // Publishing after Release means handlers that call back into this service do not wait on
      // the non-reentrant lock.
      _eventAggregator.PublishEvent(new SelectedCharacteristicsChangedEvent(documentVersion, selection.ToArray()));
    }

    public void ResetSelection(DocumentVersion documentVersion)
    {
      _logger.Trace();
      if (documentVersion == null)
      {
        return;
      }

      _lock.Wait();
      try
      {
        Selection(documentVersion).Clear();
      }
      finally
      {
        _lock.Release();
      }

      // Publishes even when the list was already empty.
      _eventAggregator.PublishEvent(new SelectedCharacteristicsChangedEvent(documentVersion, new List<Characteristic>()));
    }

    public void OnEventHandler(SelectedCharacteristicsChangedEvent e)
    {
      Commander.BeginRun(() =>
      {
        var cadCommands = _cadCommandsScoper.Get(e.DocumentVersion);
        if (e.SelectedCharacteristics.Any())
        {
          // Loads every stamp the version references. It then filters them in memory to stamps
          // whose CharacteristicId is in the event's selection and keeps their handles.
          var handles = _databaseContextProxy.ExecuteDbFunc(context =>
            context.DocumentVersions
            .Include(x => x.ReferencedCadStamps)
            .Where(x => x.Id == e.DocumentVersion.Id)
            .SelectMany(x => x.ReferencedCadStamps)
            .Include(x => x.Stamp)
            .ToList())
            .Where(x => e.SelectedCharacteristics.Any(y => y.Id == x.Stamp.CharacteristicId))
            .Select(x => x.Handle)
            .ToList();
          if (handles.Any())
          {
            cadCommands.CharacteristicStampSelect(
                SelectFunctionEnum.SquareAll,
                SelectOptionFlags.ShowSelected | SelectOptionFlags.ShowStampProperties,
                "SelectedStamps",
                handles);
            return;
          }
        }
        // Reached when the selection is empty or no stamp matches, so the named set is cleared
        // rather than left showing old stamps.
        cadCommands.SelectionSetClear("SelectedStamps");
      });
    }

    public void SetSelected(Characteristic characteristic, bool selected)
    {
      // The version comes from the first referenced CAD characteristic. Without one, the call does
      // nothing.
      DocumentVersion documentVersion = characteristic?.ReferencedCadCharacteristics?.FirstOrDefault()?.Version;
      if (documentVersion == null)
      {
        return;
      }

      // A null result means the list did not change, so no event is sent.
      Characteristic[] selection = SetSelected(characteristic, documentVersion, selected);
      if (selection != null)
      {
        _eventAggregator.PublishEvent(new SelectedCharacteristicsChangedEvent(documentVersion, selection));
      }
    }

    private Characteristic[] SetSelected(Characteristic characteristic, DocumentVersion documentVersion, bool selected)
    {
      _lock.Wait();
      try
      {
        var list = Selection(documentVersion);
        // Adding a characteristic that is already present, or removing one that is absent, falls
        // through to return null.
        if (selected && !list.Contains(characteristic, IdComparer))
        {
          list.Add(characteristic);
          return list.ToArray();
        }

        if (!selected)
        {
          // Matches by Id, so a different instance with the same Id is also removed.
          var index = list.FindIndex(c => c.Id == characteristic.Id);
          if (index >= 0)
          {
            list.RemoveAt(index);
            return list.ToArray();
          }
        }
      }
      finally
      {
        _lock.Release();
      }

      return null;
    }

    public bool IsSelected(Characteristic characteristic)
    {
      DocumentVersion documentVersion = characteristic?.ReferencedCadCharacteristics?.FirstOrDefault()?.Version;
      if (documentVersion == null)
      {
        return false;
      }

      _lock.Wait();
      try
      {
        return Selection(documentVersion).Contains(characteristic, IdComparer);
      }
      finally
      {
        _lock.Release();
      }
    }

    /// <summary>
    /// Unlike ResetSelection, this publishes no event, so the CAD highlighting stays as it is.
    /// </summary>
    public void Clear()
    {
      _lock.Wait();
      try
      {
        _selections.Clear();
      }
      finally
      {
        _lock.Release();
      }
    }
  }
}
