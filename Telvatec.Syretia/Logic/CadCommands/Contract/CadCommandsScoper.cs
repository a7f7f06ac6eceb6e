using System;
using System.Collections.Generic;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Keeps one cad commands object per document version, by the version's Id, so every caller
	/// works on the same drawing whichever copy of the version it holds.
	/// </summary>
	public class CadCommandsScoper : ICadCommandsScoper
	{
		private readonly ICadCommandsFactory _cadCommandsFactory;
		private readonly Dictionary<Guid, ICadCommands> _cadCommands = new Dictionary<Guid, ICadCommands>();
		private readonly object _lock = new object();

		public CadCommandsScoper(ICadCommandsFactory cadCommandsFactory)
		{
			_cadCommandsFactory = cadCommandsFactory;
		}

		/// <summary>
		/// Without a document version there is no drawing to work on: NoDocumentException.
		/// </summary>
		public ICadCommands Get(DocumentVersion documentVersion)
		{
			if (documentVersion == null)
			{
				throw new NoDocumentException();
			}

			lock (_lock)
			{
				if (!_cadCommands.TryGetValue(documentVersion.Id, out var cadCommands))
				{
					cadCommands = _cadCommandsFactory.CreateCommands(documentVersion);
					_cadCommands[documentVersion.Id] = cadCommands;
				}

				return cadCommands;
			}
		}

		public ICadCommands Create(DocumentVersion documentVersion)
		{
			if (documentVersion == null)
			{
				throw new NoDocumentException();
			}

			lock (_lock)
			{
				if (_cadCommands.TryGetValue(documentVersion.Id, out var oldCadCommands))
				{
					oldCadCommands.Dispose();
				}

				var cadCommands = _cadCommandsFactory.CreateCommands(documentVersion);
				_cadCommands[documentVersion.Id] = cadCommands;
				return cadCommands;
			}
		}

		public void Remove(DocumentVersion documentVersion)
		{
			lock (_lock)
			{
				if (documentVersion != null && _cadCommands.TryGetValue(documentVersion.Id, out var cadCommands))
				{
					cadCommands.Dispose();
					_cadCommands.Remove(documentVersion.Id);
				}
			}
		}

		public void Clear()
		{
			lock (_lock)
			{
				foreach (var cadCommands in _cadCommands.Values)
				{
					cadCommands.Dispose();
				}

				_cadCommands.Clear();
			}
		}
	}
}
