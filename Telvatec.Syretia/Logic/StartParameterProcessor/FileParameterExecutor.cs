/*
 * Loads or deletes documents of an inspection plan version as described by file start parameters,
 * and reports progress through published events. Remote paths are first downloaded into a
 * temporary folder. DXF, DWG and PDF files then pass through the PDF-to-DXF result view model,
 * which may ask the user in a dialog. ICP files go to the ICP data converter, and other files
 * become plain document versions after an IGES license check.
 */
namespace Telvatec.Syretia.Logic.StartParameterProcessor
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using Telvatec.Syretia.CrossCutting.Common;
	using Telvatec.Syretia.CrossCutting.DataModel;
	using Telvatec.Syretia.CrossCutting.Settings;
	using Telvatec.Syretia.Cad.Contract;
	using Telvatec.Syretia.Data.IcpDataConverter.Contract;
	using Telvatec.Syretia.Logic.LicenseChecker.Contract;
	using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
	using Telvatec.Syretia.Ui.Interactivity.Contract;
	using Telvatec.Syretia.Ui.ViewModels;
	using Ninject;

	public class FileParameterExecutor
	{
		#region Module
		#region DocumentVersionLogic
		[Inject]
		public IDocumentVersionLogic DocumentVersionLogic { get; set; }
		#endregion
		#region IcpDataConverter
		[Inject]
		public IIcpDataConverter IcpDataConverter { get; set; }
		#endregion
		#region LicenseChecker
		[Inject]
		public ILicenseChecker LicenseChecker { get; set; }
		#endregion
		#region Logging
		[Inject]
		public ILogging Logger { get; set; }
		#endregion
		#region ViewModelFactory
		[Inject]
		public IViewModelFactory ViewModelFactory { get; set; }
		#endregion
		#region Interactivity
		#region DialogService
		[Inject]
		public IDialogService DialogService { get; set; }
		#endregion
		#region EventAggregator
		[Inject]
		public IEventAggregator EventAggregator { get; set; }

		#endregion
		#endregion
		#endregion


		private string DownloadFileForLoad(string httpUrl)
		{
			Logger.Info("DownloadFileForLoad " + httpUrl);
			if (string.IsNullOrWhiteSpace(httpUrl))
				return string.Empty;
			// The name comes from the unescaped URL path, so a path ending in My%20Plan.pdf is
			// saved as My Plan.pdf. A new random subfolder under the temp path keeps downloads
			// with equal names apart.
			string filename = Path.GetFileName(Uri.UnescapeDataString(new Uri(httpUrl).AbsolutePath));
			var filedir = Path.Combine(SpecialFolders.TempPath, Path.GetRandomFileName());
			_ = Directory.CreateDirectory(filedir);
			var filepath = Path.Combine(filedir, filename);
			using var wclient = new System.Net.WebClient();
			// The download is synchronous, and a network error propagates out of Execute, ending
			// the run.
			wclient.DownloadFile(httpUrl, filepath);
			Logger.Info("DownloadFileForLoad Downloaded to " + filepath);
			return filepath;
		}

		public void Execute(ICollection<FileParameter> parameters, InspectionPlanVersion planVersion)
		{
			Logger.Trace(nameof(Execute));
			if (parameters == null)
				return;
			if (planVersion == null)
				return;
			// Ladeanteil 5 Prozent
			EventAggregator.PublishEvent(new ProgramProgressIncrementEvent(5));
			int appendedResultFileCounter = 0;
			foreach (FileParameter file in parameters)
			{
				if (file == null)
					continue;
				if (string.IsNullOrWhiteSpace(file.Action) || "Create".Equals(file.Action, StringComparison.OrdinalIgnoreCase))
				{
					#region Eine einzelne Datei laden.
					// The URL is replaced by the local path before the extension is read, so the
					// type check sees the saved file's name.
					if (file.Path.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || file.Path.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
						file.Path = this.DownloadFileForLoad(file.Path);

					string ext = Path.GetExtension(file.Path);
					if (ext != null && (ext.Equals(".dxf", StringComparison.OrdinalIgnoreCase) || ext.Equals(".dwg", StringComparison.OrdinalIgnoreCase) || ext.Equals(".pdf", StringComparison.OrdinalIgnoreCase)))
					{
						PdfToDxfResultDialogViewModel pdfResultViewModel = this.ViewModelFactory.CreatePdfToDxfResultDialogViewModel();
						bool initSucceed = pdfResultViewModel.Initialize(file.Path, false, file.ImportBehavior);
						// Failed initialization skips this file, and the continue also bypasses
						// the progress counter.
						if (!initSucceed)
						{
							continue;
						}
						if (pdfResultViewModel.AskUser)
						{
							#region Pdf: Dialog zur Konvertierung anzeigen.
							// Progress is finished before the modal dialog and restarted
							// afterwards in both outcomes. Any result other than true, whether
							// false or null, discards the file.
							EventAggregator.PublishEvent(new ProgramProgressFinishedEvent());
							bool? pdfDialogResult = this.DialogService.ShowDialog(pdfResultViewModel);
							if (pdfDialogResult != true)
							{
								EventAggregator.PublishEvent(new ProgramProgressStartEvent("Progress_ImportDocument"));
								pdfResultViewModel.Uninitialize();
								continue;
							}
							EventAggregator.PublishEvent(new ProgramProgressStartEvent("Progress_ImportDocument"));
							#endregion
						}
						// The result paths are read before Uninitialize and added with the true
						// flag, while single files use false in AddFileAsync.
						var paths = pdfResultViewModel.GetResultFilePaths();
						pdfResultViewModel.Uninitialize();
						DocumentVersionLogic.Add(paths, planVersion, true);
					}
					else if (IsIcp(file))
					{
						IcpDataConverter.AddIcp(planVersion, file.Path, file.ImportBehavior);
					}
					else
					{
						// Throws for an unlicensed IGES file; nothing here catches it, so the
						// remaining parameters are not processed.
						CheckIges(file);
						string title = Path.GetFileName(file.Path);
						this.AddFileAsync(planVersion, file.Path, file.Path, title);
					}
					#endregion
				}
				else if ("Delete".Equals(file.Action, StringComparison.OrdinalIgnoreCase))
				{
					// Only the first non-null document version whose OriginalFileName equals Name
					// exactly, case-sensitive, is deleted. When nothing matches, nothing happens.
					var documentVersion = DocumentVersionLogic.Get(planVersion).Where(x => x != null).FirstOrDefault(d => d.OriginalFileName.Equals(file.Name));
					if (documentVersion != null)
					{
						DocumentVersionLogic.Delete(documentVersion);
					}
				}
				// The value is the share of parameters handled so far: with four entries it is 25,
				// 50, 75 and 100. Skipped entries do not advance the counter.
				EventAggregator.PublishEvent(new ProgramProgressIncrementEvent((100.0 * ++appendedResultFileCounter) / parameters.Count));
			}
		}
		private void AddFileAsync(InspectionPlanVersion inspectionPlanVersion, string path, string originalFilePath, string title)
		{
			// The file name serves as both title and original file name, and the caller passes the
			// same path as current and original path.
			if (string.IsNullOrWhiteSpace(path))
				return;
			var documentVersion = new DocumentVersion()
			{
				OriginalFileName = title,
				Title = title,
			};
			DocumentVersionLogic.Add(documentVersion, inspectionPlanVersion, path, originalFilePath, false);
		}
		#region Private

		private static bool IsIcp(FileParameter file)
		{
			if (file == null)
				return false;
			string ext = Path.GetExtension(file.Path);
			return ".icp".Equals(ext, StringComparison.OrdinalIgnoreCase);
		}

		private void CheckIges(FileParameter file)
		{
			if (file == null)
				return;
			string ext = Path.GetExtension(file.Path);
			// Only .iges and .igs require a valid license status with the IGES option; every other
			// extension passes.
			if (".iges".Equals(ext, StringComparison.OrdinalIgnoreCase) ||
				".igs".Equals(ext, StringComparison.OrdinalIgnoreCase))
			{
				if (LicenseChecker.StatusValid && LicenseChecker.HasIgesOption)
					return;

				throw new Exception("Found no license for IGES files.");
			};
		}
		#endregion
	}
}
