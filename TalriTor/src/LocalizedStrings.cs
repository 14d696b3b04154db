/*
 * Named accessors for the add-in's localized interface text. Each static property passes one fixed
 * key to Get, which forwards the key, a carriage-return character and any values to
 * LocalizationManager.GetString and returns its result. Nothing is cached, so every property read
 * performs a new lookup. The keys are string literals that must match the entries
 * LocalizationManager knows.
 */
using MelroBex;

namespace TalriTor
{
    /// <summary>
    /// All members are static, so callers use the class without creating an instance.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// code is the lookup key, and values are forwarded as given. The properties below never
        /// pass values, so text that needs values must be fetched by calling Get directly with
        /// them.
        /// </summary>
        public static string Get(string code, params object[] values)
        {
            // Every lookup in the class passes the same '\r' argument, so changing it here changes
            // it for all strings at once.
            return LocalizationManager.GetString(code, '\r', values);
        }

        /// <summary>
        /// The properties are kept in alphabetical order of their names. Each one's key matches its
        /// name except where noted below. Renaming a property leaves its key unchanged, while
        /// changing a key string requires a matching entry on the LocalizationManager side.
        /// </summary>
        public static string BtnAdd
        {
            get { return Get("BtnAdd"); }
        }

        public static string BtnCancel
        {
            get { return Get("BtnCancel"); }
        }

        public static string BtnCatastreCatalogue
        {
            get { return Get("BtnCatastreCatalogue"); }
        }

        /// <summary>
        /// DataVerificationCatalogue also shows this text as its tooltip, so changing the entry
        /// changes both buttons.
        /// </summary>
        public static string BtnCatastreTooltip
        {
            get { return Get("BtnCatastreTooltip"); }
        }

        public static string BtnDetailCatalogue
        {
            get { return Get("BtnDetailCatalogue"); }
        }

        public static string BtnDetailTooltip
        {
            get { return Get("BtnDetailTooltip"); }
        }

        /// <summary>
        /// Buttons mostly come as a pair, a caption key and the same key with Tooltip added; each
        /// key is a separate entry and is looked up on its own.
        /// </summary>
        public static string BtnDoor
        {
            get { return Get("BtnDoor"); }
        }

        public static string BtnDoorTooltip
        {
            get { return Get("BtnDoorTooltip"); }
        }

        public static string BtnImport
        {
            get { return Get("BtnImport"); }
        }

        public static string BtnLayerTag
        {
            get { return Get("BtnLayerTag"); }
        }

        public static string BtnLayerTagTooltip
        {
            get { return Get("BtnLayerTagTooltip"); }
        }

        public static string BtnMaterialCatalogue
        {
            get { return Get("BtnMaterialCatalogue"); }
        }

        public static string BtnMaterialTooltip
        {
            get { return Get("BtnMaterialTooltip"); }
        }

        public static string BtnObjectCatalogue
        {
            get { return Get("BtnObjectCatalogue"); }
        }

        public static string BtnObjectTooltip
        {
            get { return Get("BtnObjectTooltip"); }
        }

        public static string BtnPaletteCatalogue
        {
            get { return Get("BtnPaletteCatalogue"); }
        }

        public static string BtnPaletteTooltip
        {
            get { return Get("BtnPaletteTooltip"); }
        }

        public static string BtnPrint
        {
            get { return Get("BtnPrint"); }
        }

        public static string BtnRemove
        {
            get { return Get("BtnRemove"); }
        }

        public static string BtnSandwichCatalogue
        {
            get { return Get("BtnSandwichCatalogue"); }
        }

        public static string BtnSandwichTooltip
        {
            get { return Get("BtnSandwichTooltip"); }
        }

        public static string BtnSaveSettings
        {
            get { return Get("BtnSaveSettings"); }
        }

        public static string BtnSelect
        {
            get { return Get("BtnSelect"); }
        }

        public static string BtnSetPrinter
        {
            get { return Get("BtnSetPrinter"); }
        }

        public static string BtnSetPrinterTooltip
        {
            get { return Get("BtnSetPrinterTooltip"); }
        }

        public static string BtnSettings
        {
            get { return Get("BtnSettings"); }
        }

        public static string BtnSettingsTooltip
        {
            get { return Get("BtnSettingsTooltip"); }
        }

        public static string BtnUnitSwitcher
        {
            get { return Get("BtnUnitSwitcher"); }
        }

        public static string BtnUnitSwitcherTooltip
        {
            get { return Get("BtnUnitSwitcherTooltip"); }
        }

        /// <summary>
        /// The keys from here to the error entries are general captions and messages. Like the
        /// buttons, each is looked up by the literal shown.
        /// </summary>
        public static string ByCategory
        {
            get { return Get("ByCategory"); }
        }

        public static string Caution
        {
            get { return Get("Caution"); }
        }

        public static string DetailAlreadyExists
        {
            get { return Get("DetailAlreadyExists"); }
        }

        public static string DetailUpdate
        {
            get { return Get("DetailUpdate"); }
        }

        public static string DoorCreated
        {
            get { return Get("DoorCreated"); }
        }

        public static string DoorOrientationExceptions
        {
            get { return Get("DoorOrientationExceptions"); }
        }

        /// <summary>
        /// This key is separate from ParamDoorOrientation further down; the two are looked up
        /// independently.
        /// </summary>
        public static string DoorOrientationParamVal
        {
            get { return Get("DoorOrientationParamVal"); }
        }

        /// <summary>
        /// The Err-prefixed keys start here. Each one is an ordinary lookup, and no value such as a
        /// file or family name is passed to it.
        /// </summary>
        public static string ErrDetailTempNotFound
        {
            get { return Get("ErrDetailTempNotFound"); }
        }

        public static string ErrFamilyTemplateNotFound
        {
            get { return Get("ErrFamilyTemplateNotFound"); }
        }

        public static string ErrFileNotFound
        {
            get { return Get("ErrFileNotFound"); }
        }

        public static string ErrFillNotFound
        {
            get { return Get("ErrFillNotFound"); }
        }

        public static string ErrLayerNotTag
        {
            get { return Get("ErrLayerNotTag"); }
        }

        /// <summary>
        /// This key is separate from LayerTagNotFound below, so the two texts can differ.
        /// </summary>
        public static string ErrLayerTagNotFound
        {
            get { return Get("ErrLayerTagNotFound"); }
        }

        public static string ErrLevelCreated
        {
            get { return Get("ErrLevelCreated"); }
        }

        public static string ErrMaterialNotFound
        {
            get { return Get("ErrMaterialNotFound"); }
        }

        /// <summary>
        /// The key is written in capitals, "ERROR", unlike the property name.
        /// </summary>
        public static string Error
        {
            get { return Get("ERROR"); }
        }

        public static string ErrorMaxLayers
        {
            get { return Get("ErrorMaxLayers"); }
        }

        public static string ErrParamNotFound
        {
            get { return Get("ErrParamNotFound"); }
        }

        public static string ErrProjectNotFound
        {
            get { return Get("ErrProjectNotFound"); }
        }

        public static string ErrSandwichNotImported
        {
            get { return Get("ErrSandwichNotImported"); }
        }

        public static string ErrSandwichTempNotFound
        {
            get { return Get("ErrSandwichTempNotFound"); }
        }

        public static string ErrTxtParamNotFound
        {
            get { return Get("ErrTxtParamNotFound"); }
        }

        public static string FamilyTypeCatalogue
        {
            get { return Get("FamilyTypeCatalogue"); }
        }

        public static string FamilyTypeName
        {
            get { return Get("FamilyTypeName"); }
        }

        public static string FillCoarseColor
        {
            get { return Get("FillCoarseColor"); }
        }

        public static string FillCutColor
        {
            get { return Get("FillCutColor"); }
        }

        public static string FillSurfaceColor
        {
            get { return Get("FillSurfaceColor"); }
        }

        /// <summary>
        /// The key is written in capitals, "INFO", unlike the property name.
        /// </summary>
        public static string Info
        {
            get { return Get("INFO"); }
        }

        public static string InsertObjectToProject
        {
            get { return Get("InsertObjectToProject"); }
        }

        public static string InsertSandwichToProject
        {
            get { return Get("InsertSandwichToProject"); }
        }

        public static string Issue
        {
            get { return Get("Issue"); }
        }

        /// <summary>
        /// This key is independent of ErrLayerTagNotFound above.
        /// </summary>
        public static string LayerTagNotFound
        {
            get { return Get("LayerTagNotFound"); }
        }

        public static string Layout
        {
            get { return Get("Layout"); }
        }

        public static string LeftDoor
        {
            get { return Get("LeftDoor"); }
        }

        public static string LoadSharedParameters
        {
            get { return Get("LoadSharedParameters"); }
        }

        public static string Map
        {
            get { return Get("Map"); }
        }

        /// <summary>
        /// The Msg-prefixed keys follow the same pattern; none of them receives values from this
        /// class.
        /// </summary>
        public static string MsgCreatedDetail
        {
            get { return Get("MsgCreatedDetail"); }
        }

        public static string MsgCreatedFamily
        {
            get { return Get("MsgCreatedFamily"); }
        }

        public static string MsgCreatedMaterial
        {
            get { return Get("MsgCreatedMaterial"); }
        }

        public static string MsgCreatedSandwich
        {
            get { return Get("MsgCreatedSandwich"); }
        }

        public static string MsgMapZoneCreating
        {
            get { return Get("MsgMapZoneCreating"); }
        }

        public static string MsgMaterialExists
        {
            get { return Get("MsgMaterialExists"); }
        }

        public static string MsgSaveDoorSettings
        {
            get { return Get("MsgSaveDoorSettings"); }
        }

        public static string MsgSettingsSaved
        {
            get { return Get("MsgSettingsSaved"); }
        }

        public static string MsgUnitImperial
        {
            get { return Get("MsgUnitImperial"); }
        }

        public static string MsgUnitMetric
        {
            get { return Get("MsgUnitMetric"); }
        }

        public static string MsgUpdatedMaterial
        {
            get { return Get("MsgUpdatedMaterial"); }
        }

        public static string MsgUpdater
        {
            get { return Get("MsgUpdater"); }
        }

        /// <summary>
        /// The key is lowercase, "name", unlike the property name.
        /// </summary>
        public static string Name
        {
            get { return Get("name"); }
        }

        public static string NoPrintSetting
        {
            get { return Get("NoPrintSetting"); }
        }

        public static string NoSetInProject
        {
            get { return Get("NoSetInProject"); }
        }

        public static string NothingToPrint
        {
            get { return Get("NothingToPrint"); }
        }

        public static string NotPrinted
        {
            get { return Get("NotPrinted"); }
        }

        public static string NumberOfSetsPrinted
        {
            get { return Get("NumberOfSetsPrinted"); }
        }

        /// <summary>
        /// The panel keys sit together because of the alphabetical order. Each is fetched anew
        /// whenever it is read.
        /// </summary>
        public static string PanelCatalogues
        {
            get { return Get("PanelCatalogues"); }
        }

        public static string PanelFamilyTools
        {
            get { return Get("PanelFamilyTools"); }
        }

        public static string PanelProjectTools
        {
            get { return Get("PanelProjectTools"); }
        }

        public static string PanelSettings
        {
            get { return Get("PanelSettings"); }
        }

        /// <summary>
        /// This key is unrelated to DoorOrientationParamVal; each has its own entry.
        /// </summary>
        public static string ParamDoorOrientation
        {
            get { return Get("ParamDoorOrientation"); }
        }

        public static string ParamGroupProperties
        {
            get { return Get("ParamGroupProperties"); }
        }

        public static string ParamGroupTools
        {
            get { return Get("ParamGroupTools"); }
        }

        public static string Printer
        {
            get { return Get("Printer"); }
        }

        public static string PrintSetAdd
        {
            get { return Get("PrintSetAdd"); }
        }

        public static string PrintSettings
        {
            get { return Get("PrintSettings"); }
        }

        public static string PromptSelectCompoundStructure
        {
            get { return Get("PromptSelectCompoundStructure"); }
        }

        /// <summary>
        /// The key is written in capitals, "QUESTION", unlike the property name.
        /// </summary>
        public static string Question
        {
            get { return Get("QUESTION"); }
        }

        public static string RightDoor
        {
            get { return Get("RightDoor"); }
        }

        public static string SetPrinterName
        {
            get { return Get("SetPrinterName"); }
        }

        public static string SharedParameters
        {
            get { return Get("SharedParameters"); }
        }

        public static string SharedParametersLoaded
        {
            get { return Get("SharedParametersLoaded"); }
        }

        public static string TexturePathInfo
        {
            get { return Get("TexturePathInfo"); }
        }

        /// <summary>
        /// The Title-prefixed keys come next in alphabetical order and are ordinary lookups with no
        /// values.
        /// </summary>
        public static string TitleDoorFamilySelect
        {
            get { return Get("TitleDoorFamilySelect"); }
        }

        public static string TitleDoorSettings
        {
            get { return Get("TitleDoorSettings"); }
        }

        public static string TitleDownloadProgress
        {
            get { return Get("TitleDownloadProgress"); }
        }

        public static string TitleGenerateSandwich
        {
            get { return Get("TitleGenerateSandwich"); }
        }

        public static string TitleImportDetail
        {
            get { return Get("TitleImportDetail"); }
        }

        public static string TitleImportFamily
        {
            get { return Get("TitleImportFamily"); }
        }

        public static string TitleImportMaterial
        {
            get { return Get("TitleImportMaterial"); }
        }

        public static string UpdateFileNotValid
        {
            get { return Get("UpdateFileNotValid"); }
        }

        /// <summary>
        /// This key is separate from MsgUpdater above.
        /// </summary>
        public static string UpdaterNotFound
        {
            get { return Get("UpdaterNotFound"); }
        }

        /// <summary>
        /// Var1 and Var2 are looked up by those literal keys, like every other property.
        /// </summary>
        public static string Var1
        {
            get { return Get("Var1"); }
        }

        public static string Var2
        {
            get { return Get("Var2"); }
        }
    }
}
