// SolidWorks stand-in: the interop declarations DALSARIO calls, with the members it uses only.
// Not SolidWorks' own assemblies; the working behaviour is in Uygulama.cs.
using System;

namespace SolidWorks.Interop.sldworks
{
    public interface ISldWorks
    {
        bool Visible { get; set; }
        object ActiveDoc { get; }
        ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings);
        object GetOpenDocumentByName(string documentName);
        object ActivateDoc3(string name, bool useUserPreferences, int option, ref int errors);
        void CloseDoc(string name);
        object NewDocument(string templateName, int paperSize, double width, double height);
        object GetExportFileData(int fileType);
        object GetMathUtility();
        string GetUserPreferenceStringValue(int userPreference);
        bool ReplaceReferencedDocument(string referencingDocument, string referencedDocument, string newReference);
        TaskpaneView CreateTaskpaneView2(string bitmap, string toolTip);
    }

    public interface IModelDoc2
    {
        int GetType();
    }

    public interface ModelDoc2 : IModelDoc2
    {
        new int GetType();
        string GetTitle();
        string GetPathName();
        bool Visible { get; set; }
        ModelDocExtension Extension { get; }
        FeatureManager FeatureManager { get; }
        SketchManager SketchManager { get; }
        object ActiveView { get; }
        object FirstFeature();
        object GetActiveConfiguration();
        object GetConfigurationNames();
        object GetActiveSketch2();
        bool ShowConfiguration2(string configurationName);
        void ClearSelection2(bool all);
        bool ForceRebuild3(bool topOnly);
        bool GetSaveFlag();
        void SetSaveFlag();
        bool IsOpenedReadOnly();
        bool Save3(int options, ref int errors, ref int warnings);
        bool SaveBMP(string fileName, int width, int height);
        void ShowNamedView2(string viewName, int viewId);
        void ViewZoomtofit2();
        void GraphicsRedraw2();
    }

    public interface PartDoc
    {
        object GetBodies2(int bodyType, bool visibleOnly);
        object GetPartBox(bool inModelUnits);
        string GetMaterialPropertyName2(string configuration, out string database);
        bool ExportToDWG2(string filePath, string modelName, int action, bool exportToSingleFile, object alignment,
            bool isXDirFlipped, bool isYDirFlipped, int sheetMetalOptions, object views);
    }

    public interface AssemblyDoc
    {
        int ResolveAllLightWeightComponents(bool warnUser);
    }

    /// <summary>Extension.CustomPropertyManager[konfig]: the manager of a configuration ("" for the file).</summary>
    public interface CustomPropertyManagers
    {
        CustomPropertyManager this[string configuration] { get; }
    }

    public interface ModelDocExtension
    {
        CustomPropertyManagers CustomPropertyManager { get; }
        CustomPropertyManager get_CustomPropertyManager(string configuration);
        object GetMassProperties2(int accuracy, out int status, bool useSelected);
        bool LoadDraftingStandard(string fileName);
        bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings);
        BomTableAnnotation InsertBomTable3(string templateName, double x, double y, int bomType, string configuration,
            bool hidden, int indentedNumbering, bool detailedCutList);
        bool DeleteSelection2(int options);
    }

    public interface CustomPropertyManager
    {
        object GetNames();
        int Get6(string fieldName, bool useCached, out string valOut, out string resolvedValOut, out bool wasResolved, out bool linkToProperty);
        int GetType2(string fieldName);
        int Add3(string fieldName, int fieldType, string fieldValue, int overwriteExisting);
    }

    public interface Configuration
    {
        string Name { get; }
        string AlternateName { get; }
        bool UseAlternateNameInBOM { get; }
        object GetRootComponent3(bool resolve);
    }

    public interface Component2
    {
        string Name2 { get; }
        string ReferencedConfiguration { get; set; }
        bool ExcludeFromBOM { get; }
        object GetChildren();
        string GetPathName();
        bool IsSuppressed();
        bool IsEnvelope();
        object GetModelDoc2();
    }

    public interface Feature
    {
        string Name { get; }
        string GetTypeName2();
        object GetNextFeature();
        object GetFirstSubFeature();
        object GetNextSubFeature();
        object GetDefinition();
        bool ModifyDefinition(object definition, object topDoc, object component);
        bool Select2(bool append, int mark);
        bool IsSuppressed();
    }

    public interface SheetMetalFeatureData
    {
        double Thickness { get; set; }
        double BendRadius { get; set; }
        double KFactor { get; set; }
        int BendAllowanceType { get; set; }
        CustomBendAllowance GetCustomBendAllowance();
        void SetCustomBendAllowance(CustomBendAllowance bendAllowance);
        void SetOverrideDefaultParameter(bool overrideDefault);
        void SetOverrideDefaultParameter2(int parameter, bool overrideDefault);
    }

    public interface CustomBendAllowance
    {
        int Type { get; set; }
        double KFactor { get; set; }
    }

    public interface FeatureManager
    {
        CustomBendAllowance CreateCustomBendAllowance();
        Feature FeatureExtrusion3(bool sd, bool flip, bool dir, int t1, int t2, double d1, double d2,
            bool dchk1, bool dchk2, bool ddir1, bool ddir2, double dang1, double dang2,
            bool offsetReverse1, bool offsetReverse2, bool translateSurface1, bool translateSurface2,
            bool merge, bool useFeatScope, bool useAutoSelect, int t0, double startOffset, bool flipStartOffset);
        Feature FeatureRevolve2(bool singleDir, bool isSolid, bool isThin, bool isCut, bool reverseDir, bool bothDirectionUpToSameEntity,
            int dir1Type, int dir2Type, double dir1Angle, double dir2Angle, bool offsetReverse1, bool offsetReverse2,
            double offsetDistance1, double offsetDistance2, int thinType, double thinThickness1, double thinThickness2,
            bool merge, bool useFeatScope, bool useAutoSelect);
        Feature InsertSheetMetalBaseFlange2(double thickness, bool thickenReverse, double radius, double extrude1Distance,
            double extrude2Distance, bool flipExtruDir, int endCondition1, int endCondition2, int dirToUse,
            CustomBendAllowance bendAllowance, bool useGaugeTable, int reliefType, double reliefWidth, double reliefDepth,
            double reliefRatio, bool useReliefRatio, bool useDefaultRelief, bool useDefaultBendAllowance, bool mergeResult);
        Feature FeatureCut4(bool sd, bool flip, bool dir, int t1, int t2, double d1, double d2,
            bool dchk1, bool dchk2, bool ddir1, bool ddir2, double dang1, double dang2,
            bool offsetReverse1, bool offsetReverse2, bool translateSurface1, bool translateSurface2, bool normalCut,
            bool useFeatScope, bool useAutoSelect, bool assemblyFeatureScope, bool autoSelectComponents,
            bool propagateFeatureToParts, int t0, double startOffset, bool flipStartOffset, bool optimizeGeometry);
    }

    public interface SketchManager
    {
        bool AddToDB { get; set; }
        void InsertSketch(bool updateEditRebuild);
        object CreateLine(double x1, double y1, double z1, double x2, double y2, double z2);
        object CreateCenterLine(double x1, double y1, double z1, double x2, double y2, double z2);
        object CreateArc(double xc, double yc, double zc, double x1, double y1, double z1, double x2, double y2, double z2, short direction);
        object CreateCircleByRadius(double xc, double yc, double zc, double radius);
        object CreateCornerRectangle(double x1, double y1, double z1, double x2, double y2, double z2);
    }

    public interface Sketch
    {
        MathTransform ModelToSketchTransform { get; }
    }

    public interface MathUtility
    {
        object CreatePoint(object arrayData);
    }

    public interface MathPoint
    {
        object ArrayData { get; }
        object MultiplyTransform(object transform);
    }

    public interface MathTransform
    {
        object ArrayData { get; }
    }

    public interface Body2
    {
        object GetFaces();
        object GetEdges();
        int GetFaceCount();
        object GetBodyBox();
        double[] GetMassProperties(double density);
        void GetExtremePoint(double dirX, double dirY, double dirZ, out double x, out double y, out double z);
    }

    public interface Face2
    {
        double[] Normal { get; }
        double GetArea();
        object GetBox();
        object GetSurface();
        object GetEdges();
        int GetEdgeCount();
    }

    public interface Surface
    {
        object CylinderParams { get; }
        bool IsPlane();
        bool IsCylinder();
    }

    public interface Edge
    {
        object GetCurve();
        double[] GetCurveParams2();
    }

    public interface Curve
    {
        bool IsLine();
    }

    public interface Entity
    {
        bool Select4(bool append, object data);
    }

    public interface BomTableAnnotation
    {
        BomFeature BomFeature { get; }
        string GetColumnCustomProperty(int column);
        object GetModelPathNames(int row, out string itemNumber, out string partNumber);
    }

    public interface BomFeature
    {
        Feature GetFeature();
    }

    public interface TableAnnotation
    {
        int RowCount { get; }
        int ColumnCount { get; }
        string GetColumnTitle(int column);
        int GetColumnType(int column);
        int GetHeaderCount();
        int GetHeaderStyle();
        string get_Text(int row, int column);
    }

    public interface ExportPdfData
    {
        bool ViewPdfAfterSaving { get; set; }
        bool SetSheets(int which, object sheets);
    }

    public interface TaskpaneView
    {
        bool DisplayWindowFromHandlex64(long handle);
        bool DeleteView();
    }

    public interface ModelView
    {
        int FrameWidth { get; }
        int FrameHeight { get; }
    }

    /// <summary>
    /// Only the silent and read-only flags are declared; SolidWorks defines further open options as
    /// higher bit values.
    /// </summary>
    public enum swOpenDocOptions_e { swOpenDocOptions_Silent = 1, swOpenDocOptions_ReadOnly = 2 }
    /// <summary>
    /// SolidWorks also numbers further document kinds above 3, layouts and imported parts among
    /// them, which this stub lacks.
    /// </summary>
    public enum swDocumentTypes_e { swDocNONE = 0, swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }
    public enum swCustomPropertyAddOption_e { swCustomPropertyOnlyIfNew = 0, swCustomPropertyDeleteAndAdd = 1, swCustomPropertyReplaceValue = 2 }
    /// <summary>
    /// SolidWorks also returns type-mismatch results, 2 and 3, which this stub does not declare.
    /// </summary>
    public enum swCustomInfoAddResult_e { swCustomInfoAddResult_AddedOrChanged = 0, swCustomInfoAddResult_GenericFail = 1 }
}

namespace SolidWorks.Interop.swconst
{
    public enum swBendAllowanceTypes_e { swBendAllowanceBendTable = 1, swBendAllowanceKFactor = 2, swBendAllowanceDirect = 3, swBendAllowanceDeduction = 4 }
    /// <summary>
    /// Only solid bodies are declared; SolidWorks' enum also has sheet, wire and other body kinds,
    /// and -1 for all bodies.
    /// </summary>
    public enum swBodyType_e { swSolidBody = 0 }
    public enum swBomType_e { swBomType_TopLevelOnly = 1, swBomType_PartsOnly = 2, swBomType_Indented = 3 }
    public enum swCustomInfoGetResult_e { swCustomInfoGetResult_CachedValue = 0, swCustomInfoGetResult_ResolvedValue = 1, swCustomInfoGetResult_NotPresent = 2 }
    /// <summary>
    /// Only blind, through all and mid plane are declared; SolidWorks fills values 2 to 5 and above
    /// with further end conditions such as up to vertex or surface.
    /// </summary>
    public enum swEndConditions_e { swEndCondBlind = 0, swEndCondThroughAll = 1, swEndCondMidPlane = 6 }
    public enum swExportDataFileType_e { swExportPdfData = 1 }
    public enum swExportDataSheetsToExport_e { swExportData_ExportAllSheets = 1, swExportData_ExportCurrentSheet = 2 }
    public enum swExportToDWG_e { swExportToDWG_ExportSheetMetal = 1, swExportToDWG_ExportSelectedFacesOrLoops = 2 }
    public enum swRebuildOnActivation_e { swUserDecision = 0, swDontRebuildActiveDoc = 1, swRebuildActiveDoc = 2 }
    public enum swSaveAsOptions_e { swSaveAsOptions_Silent = 1 }
    public enum swSaveAsVersion_e { swSaveAsCurrentVersion = 0 }
    public enum swStandardViews_e { swIsometricView = 7 }
    public enum swStartConditions_e { swStartSketchPlane = 0 }
    public enum swTableHeaderPosition_e { swTableHeader_Top = 1, swTableHeader_Bottom = 2 }
    public enum swUserPreferenceStringValue_e { swDefaultTemplatePart = 8 }
}

namespace SolidWorks.Interop.swpublished
{
    public interface SwAddin
    {
        bool ConnectToSW(object thisSW, int cookie);
        bool DisconnectFromSW();
    }
}
