/*
 * Declares the commands that the drawing of one document version takes: open, load, save and
 * export it, drive the viewer, select and sort stamps and characteristics, and create, read,
 * change and delete CAD characteristics, stamps and layers. Instances come from
 * ICadCommandsFactory and are shared per document version through CadCommandsScoper. The scoper
 * disposes an instance when it is replaced, removed or cleared, so a caller that got one from the
 * scoper leaves disposing to it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Drives the drawing of one document version with commands of the cad kernel and keeps its
	/// stamps in step with the database.
	/// </summary>
	public interface ICadCommands : IDisposable
	{
		/// <summary>
		/// Gets the command context the commands run in.
		/// </summary>
		ICadCommandContext Context { get; }

		bool LoadingInProgress { get; set; }

		bool LoadingFinished { get; set; }

		/// <summary>
		/// Gets the fonts that were replaced while the drawing was read: font, font type, replacement.
		/// </summary>
		List<Tuple<string, int, string>> MissingFonts { get; }

		/// <summary>
		/// Arguments for such a line can be written with the ToCadString extensions: text in double
		/// quotes, numbers in invariant culture, points as x,y,z, enums as their number and other
		/// objects as one-line JSON.
		/// </summary>
		void ExecuteCommandFromInput(string command);

		void Open();

		void Save();

		/// <summary>
		/// With the defaults, a call hides the stamps of the given handles and leaves their
		/// referenced CAD elements as they are.
		/// </summary>
		void SetStampsVisibility(ICollection<string> stampHandles, bool visible = false, bool hideReferencedCADElements = false);

		bool ShowAnnotations(bool show);

		/// <summary>
		/// Gets the annotations among the given handles that lie under the position.
		/// </summary>
		ICollection<AnnotationHit> AnnotationHit(Point3D position, ICollection<string> handles);

		/// <summary>
		/// Drags the annotations of the given handles from the start position and gives where they end.
		/// </summary>
		ICollection<AnnotationHit> AnnotationDrag(Point3D startPosition, ICollection<string> handles);

		void AnnotationHighlight(ICollection<DocumentAnnotation> annotations);

		/// <summary>
		/// With the defaults, the after-load macro runs and the file is not treated as having come
		/// from a PDF.
		/// </summary>
		void LoadFile(string filePath, bool runAfterLoadMacro = true, bool wasPdf = false);

		void StartTransaction(CancellationToken token);

		void EndTransaction();

		void AbortTransaction();

		/// <summary>
		/// The function value picks how objects are taken: all handles, pre-filtered, a square, a
		/// set, a mouse click, or a click dragged to an end point or a window.
		/// </summary>
		ICollection<CadSelectedItem> CharacteristicSelect(SelectFunctionEnum function, SelectOptionFlags options, string name, Point3D position);

		void CharacteristicStampModify(string keywordId, string valueId, string keywordProperty, string valueProperty, Point3D mouseDownPoint);

		void CharacteristicStampResetView(string handleOrKeyword, string value);

		/// <summary>
		/// The three CharacteristicStampSelect overloads differ only in their last argument: a
		/// point, one string or a list of strings.
		/// </summary>
		ICollection<CadSelectedItem> CharacteristicStampSelect(SelectFunctionEnum function, SelectOptionFlags options, string selectionSet, Point3D position);

		ICollection<CadSelectedItem> CharacteristicStampSelect(SelectFunctionEnum function, SelectOptionFlags options, string selectionSet, string param);

		ICollection<CadSelectedItem> CharacteristicStampSelect(SelectFunctionEnum function, SelectOptionFlags options, string selectionSet, ICollection<string> param);

		void CharacteristicStampSetView(string handleOrKeyword, string value);

		void CharacteristicStampZoom(string handleOrKeyword, string value);

		ICollection<string> CharacteristicStampSortByPosition(string selectionSet, string keyword, Point3D centerPoint);

		ICollection<string> CharacteristicStampGetVisibleIds();

		void SelectionSetClear(string name);

		ICollection<string> BSystemLabelGetAllNames();

		ICollection<string> FileGetLayouts();

		ICollection<Layer> FileGetLayers();

		void FileSwitchToLayout(string layoutName);

		void FileExportDwg(string path, bool onlyStamps);

		void FileImportDxf(string path);

		/// <summary>
		/// The export parameter objects are named json; CadCommandsExtensions.GetJsonFromObject
		/// writes such an object as JSON on one line.
		/// </summary>
		void ExportPdf(ExportParameterPdf json);

		void ExportSvg(ExportParameterSvg json);

		ICollection<StampFileName> ExportRasterImage(ExportParameterRasterImage json);

		ICollection<CharacteristicQuadrant> ExportCharacteristicQuadrant();

		ParamsModelExtent ViewerModelExtents();

		void ViewerDolly(Point3D startPoint, Point3D endPoint);

		/// <summary>
		/// Each SyncedDocument variant takes a second native database by its address;
		/// ToCadString(IntPtr) writes that address through ToInt64, so it fits in both 32- and
		/// 64-bit processes.
		/// </summary>
		void ViewerDollySyncedDocument(IntPtr database, Point3D startPoint, Point3D endPoint);

		void ViewerOrbit3d(Point3D startPoint);

		void ViewerRegen();

		void ViewerZoomExtents();

		void ViewerZoomExtentsSyncedDocument(IntPtr database);

		void ViewerZoomFactor(double factor);

		void ViewerZoomFactorSyncedDocument(IntPtr database, double factor);

		void ViewerZoomFactorToPoint(double factor, Point3D pt);

		void ViewerZoomFactorToPointSyncedDocument(IntPtr database, double factor, Point3D pt);

		Point3D ViewerGetActiveViewPosition();

		void ViewerZoomWindow(Point3D firstPoint, Point3D secondPoint);

		void ViewerZoomWindowSyncedDocument(IntPtr database, Point3D firstPoint, Point3D secondPoint);

		ICollection<CadSelectedItem> SelectionSelect(SelectFunctionEnum function, SelectOptionFlags options, string name, Point3D position);

		ICollection<CadSelectedItem> SelectionSelect(SelectFunctionEnum function, SelectOptionFlags options, string name, string param);

		ICollection<CadSelectedItem> SelectionSelectPrevious(SelectOptionFlags options, string name);

		ICollection<CadElementInfo> TextParserAnalyzeSelectionAsOne(string name);

		ICollection<CadElementInfo> TextParserAnalyzeSelection(string name);

		/// <summary>
		/// The database argument is a native database address, as with the SyncedDocument viewer
		/// commands.
		/// </summary>
		ICollection<RefoundCharacteristic> CompareFindEqualCharacterisitics(IntPtr database, bool compareActualView);

		ICollection<string> CompareIcpRepairSubstituteReferencedCadElements(ParamsRepairIcpInput json);

		ICollection<double> CompareIsOldStyleRasterImport();

		void SyncStampTemplatesDbToDwg();

		/// <summary>
		/// Called with no arguments, filter is an empty array, not null, as C# builds params arrays
		/// that way.
		/// </summary>
		void SyncStampStyleToMatchDb(params Characteristic[] filter);

		/// <summary>
		/// Creating returns strings, which GetCadCharacteristic and DeleteCharacteristics later
		/// take back as handles.
		/// </summary>
		ICollection<string> CreateCadCharacteristics(ICollection<CadCharacteristic> collection);

		string CreateCadCharacteristic(CadCharacteristic data);

		void DeleteCharacteristics(ICollection<string> collection);

		void ModifyCadCharacteristics(ICollection<CadCharacteristic> collection);

		ICollection<CadCharacteristic> GetCadCharacteristics();

		CadCharacteristic GetCadCharacteristic(string handle);

		/// <summary>
		/// As with characteristics, the returned strings are what GetCadStamp and
		/// DeleteCharacteristicStamps take as handles.
		/// </summary>
		ICollection<string> CreateCadStamps(ICollection<CadStamp> collection);

		string CreateCadStamp(CadStamp data);

		void DeleteCharacteristicStamps(ICollection<string> collection);

		void ModifyCadStamps(ICollection<CadStamp> collection);

		void ModifyCadStamp(CadStamp data);

		ICollection<CadStamp> GetCadStamps();

		CadStamp GetCadStamp(string handle);

		/// <summary>
		/// Layer equality compares the name together with Off and Hidden, while its hash uses only
		/// the name. Two layers that differ only in state therefore share a hash but stay distinct
		/// in a set.
		/// </summary>
		void ModifyLayers(ICollection<Layer> collection);
	}
}
