/*
 * Builds this add-in's Revit ribbon at startup: one tab holding general, AR, KR, section-choice
 * and checklist panels, each with pulldowns of commands. OnStartup reuses any tab, panel or named
 * pulldown that already exists under the same name and creates it otherwise. It then fills each
 * pulldown with PushButtonData entries that point Revit at command classes in this assembly by
 * full type name. GetIconSource turns embedded resource bitmaps into ribbon images, and
 * GetHideButtonConcept adds a second, prefixed entry for each command to an unlabeled pulldown. A
 * ViewActivated handler keeps ApartMainPage._doc set to the document of the most recently
 * activated view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB.Events;
using ClashesManager;
using ClashesManager.Revit;
using Concept.CP_CA.Checking.ExternalCommands;
using Concept.CP_CA.Checking.DoorHostCheck;
using Concept.CP_CA.Checking.FullCheck;
using Concept.CP_CA.Checking.ID;
using Concept.CP_CA.Checking.VolumeCalculation;
using Concept.TORROREX;
using Autodesk.Revit.UI;
using ApartmentParameters;
using Concept.CP_CA.Checking;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using Concept.Properties;
using Autodesk.Revit.DB;

namespace Concept
{
    /// <summary>
    /// Revit calls OnStartup once when it loads the add-in and OnShutdown when it closes. All
    /// ribbon items and the view-activation subscription are set up in OnStartup.
    /// </summary>
    class ConceptApp : IExternalApplication
    {
        private const string TAB_NAME = "Ромашка";
        private const string PANEL_NAME = "Ромашка.Общее";
        private const string PANEL_NAME_AR = "Ромашка. АР";
        private const string PANEL_NAME_KR = "Ромашка. КР";
        private const string PANEL_CHECK = "Ромашка. Чек-листы";
        /// <summary>
        /// Used as the visible text of buttons and of the hidden pulldown. A label made only of
        /// this character shows nothing, so those items display just their icon, or nothing at all
        /// if they have no image.
        /// </summary>
        private const string HIDDEN_TOKEN = "\u200B"; // zero-width пробел

        /// <summary>
        /// Path of this DLL. Every PushButtonData needs it together with a class full name so Revit
        /// can load the command when the button is clicked. It holds the same value as the local
        /// assemblyLocation in OnStartup.
        /// </summary>
        private string _assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// Nothing is released here. The ViewActivated subscription and the ribbon items stay as
        /// they are, and success is returned.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Native GDI call that frees the bitmap handle produced by GetHbitmap. The managed Bitmap
        /// does not own that handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Converts a GDI+ bitmap from resources into a WPF ImageSource, which is the type the
        /// Revit ribbon accepts for icons. Int32Rect.Empty takes the whole bitmap with no cropping.
        /// The GDI bitmap handle is deleted once the copy is made.
        /// </summary>
        public static ImageSource GetIconSource(System.Drawing.Bitmap bmp)
        {
            // GetHbitmap allocates a new GDI bitmap on every call, and the caller must free it.
            var hBitmap = bmp.GetHbitmap();
            var source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // Without this call, every icon would leave one GDI handle allocated for the life of
            // the Revit process. With about thirty icons per startup, the number of leaked handles
            // would add up.
            DeleteObject(hBitmap);
            return source;
        }

        /// <summary>
        /// Handler for UIControlledApplication.ViewActivated, subscribed in OnStartup. It records
        /// the document of each newly activated view, so a switch between open projects changes the
        /// stored document as well.
        /// </summary>
        private void Application_ViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e) //активный документ
        {
            // Any exception is caught and dropped, so a failure here never reaches Revit's event
            // dispatch, and the previous document stays stored.
            try
            {
                // A static field, so ApartMainPage code reads the document without it being passed
                // in. It stays null until the first view is activated after startup.
                ApartMainPage._doc = e.Document;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Order matters here. The tab must exist before any panel is looked up or created, each
        /// pulldown must exist before buttons are added to it, and the hidden pulldown is filled
        /// before the visible checklist buttons are built.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            // Collects only the PushButtons created in the checklist pulldown. The loop near the
            // end attaches one shared contextual-help link to all of them. The general-parameter
            // buttons get their help set on their data objects instead.
            List<PushButton> pushButton = new List<PushButton>();
            string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // Subscribed before any ribbon work, so the handler is registered even if a later step
            // throws.
            application.ViewActivated += Application_ViewActivated;
            
            // Создаем или берем уже имеющуюся вкладку
            try
            {
                // CreateRibbonTab fails when a tab with this name already exists, for example when
                // another add-in created it first. The empty catch lets startup go on and use the
                // existing tab.
                application.CreateRibbonTab(TAB_NAME);
            }
            catch (Exception)
            {

            }

            // FindPanel returns null both when the tab has no panels and when no panel has this
            // name. Only then is a new panel created, so a panel of the same name already on the
            // shared tab is reused rather than duplicated.
            var panel = FindPanel(application, TAB_NAME, PANEL_NAME) ?? application.CreateRibbonPanel(TAB_NAME, PANEL_NAME);


            // The pulldown "ELVORIASetGeneralParams" is taken from the panel when another add-in
            // sharing the tab made it first, and created otherwise.
            PulldownButton generalParamsButton = panel.GetItems().OfType<PulldownButton>().FirstOrDefault(b => b.Name == "ELVORIASetGeneralParams")
                ?? panel.AddItem(new PulldownButtonData("ELVORIASetGeneralParams", "Общие параметры")) as PulldownButton;

            //Выбор раздела

            ImageSource iconMaxAll = GetIconSource(Resources.EmptySmallIco);


            // Same find-or-create pattern for the AR panel, which holds the AR tools pulldown.
            RibbonPanel ribbonPanelAR = FindPanel(application, TAB_NAME, PANEL_NAME_AR) ?? application.CreateRibbonPanel(TAB_NAME, PANEL_NAME_AR);

            // Panel that holds only the hidden pulldown. Its title is the literal string here, not
            // one of the constants above.
            RibbonPanel ribbonPanelSectionChoice = FindPanel(application, TAB_NAME, "Выберите Раздел") ?? application.CreateRibbonPanel(TAB_NAME, "Выберите Раздел");

            // As with the general panel, the pulldown "ELVORIASetARParams" is reused or created.
            // Both AR tool buttons are added to it.
            PulldownButton ARConcrParamButton = ribbonPanelAR.GetItems()
                .OfType<PulldownButton>()
                .FirstOrDefault(b => b.Name == "ELVORIASetARParams")
                ?? ribbonPanelAR.AddItem(new PulldownButtonData("ELVORIASetARParams", "Инструменты АР")) as PulldownButton;

            // Same find-or-create pattern for the KR panel.
            RibbonPanel ribbonPanelKR = FindPanel(application, TAB_NAME, PANEL_NAME_KR) ?? application.CreateRibbonPanel(TAB_NAME, PANEL_NAME_KR);

            // The same for the "KRTools" pulldown on the KR panel, which takes the volume command.
            PulldownButton KRButton = ribbonPanelKR.GetItems()
                .OfType<PulldownButton>()
                .FirstOrDefault(b => b.Name == "KRTools")
                ?? ribbonPanelKR.AddItem(new PulldownButtonData("KRTools", "Инструменты КР")) as PulldownButton;
          
            // The hidden "hideButton" pulldown on the section-choice panel is reused or created.
            // GetHideButtonConcept adds every command to it.
            PulldownButton HideButton = ribbonPanelSectionChoice.GetItems()
                .OfType<PulldownButton>()
                .FirstOrDefault(b => b.Name == "hideButton")
                ?? ribbonPanelSectionChoice.AddItem(new PulldownButtonData("hideButton", HIDDEN_TOKEN)) as PulldownButton;

            // Fills the hidden pulldown with a second entry for each command, each labelled with a
            // group prefix. Its items use the same internal names as the visible buttons, but they
            // sit on a different panel.
            GetHideButtonConcept(HideButton);

            // The checklist panel is looked up like the others, but the "CPCA check" pulldown
            // below is always added anew, without a name lookup.
            var ribbonPanelCheck = FindPanel(application, TAB_NAME, PANEL_CHECK) ?? application.CreateRibbonPanel(TAB_NAME, PANEL_CHECK);

            var cpCAButton = new PulldownButtonData("CPCA check", "Чек-лист");
            // AddItem returns a RibbonItem, and the cast gives the PulldownButton that all the
            // checklist commands are added to.
            var buttonCpCA = ribbonPanelCheck.AddItem(cpCAButton) as PulldownButton;
            var iconCheck = GetIconSource(Resources.Check);
            buttonCpCA.ItemText = "Чек-лист BIM\n\u200F"; //\u200F - пустая языковая метка, она продвигает текст на следующую строку и позволяет кнопке быть больше по размеру.
            buttonCpCA.LargeImage = iconCheck;
            // The Excel icon is used only for the full-report button, which is placed first and
            // split off from the numbered items by a separator.
            var iconMaxExcel = GetIconSource(Resources.excel);
            //Полный отчет по модели
            var buttonDataFullCheckConcept = new PushButtonData(
                "CmdFullCheckConcept",
                "Вывести полный отчет по модели",
                assemblyLocation,
                typeof(CmdFullCheckConcept).FullName)
            {
                LargeImage = iconMaxExcel
            };
            // Each checklist button follows the same pattern: build data with assemblyLocation and
            // the command's full type name, set a large icon and a tooltip, add it to the
            // pulldown, and store the returned PushButton in pushButton.
            buttonDataFullCheckConcept.ToolTip = "Создает эксель файл со списком ошибок по чек-листу";

            // AddPushButton returns the created button. Keeping it in the list is what gives it
            // the shared help link later.
            pushButton.Add(buttonCpCA.AddPushButton(buttonDataFullCheckConcept));

            // Separates the full-report entry from the numbered single checks that follow.
            buttonCpCA.AddSeparator();

            var iconLevelManager = GetIconSource(Resources.levelManager);
            //Проверка левелей
            var buttonDataLevelsManagerCmd = new PushButtonData(
                "LevelsManagerCmd",
                "п.1 Проверка уровней",
                assemblyLocation,
                typeof(LevelsManagerCmd).FullName)
            {
                LargeImage = iconLevelManager
            };
            // The "п." numbers in the labels follow a numbered checklist and skip some numbers.
            // The order in which buttons are added here is the order the pulldown shows.
            buttonDataLevelsManagerCmd.ToolTip = "Менеджер уровней, где можно проверить наименование, дублирование уровней, а также их расположение по плитам";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataLevelsManagerCmd));

            var iconBasePoint = GetIconSource(Resources.basePoint);
            //Проверка базовой точки
            var buttonDataBasePointOfProject = new PushButtonData(
                "BasePointOfProject",
                "п.2 Расположение базовой точки",
                assemblyLocation,
                typeof(BasePointOfProject).FullName)
            {
                LargeImage = iconBasePoint
            };
            buttonDataBasePointOfProject.ToolTip = "Проверяет лежит ли базовая точка проекта на пересечении осей А-1 и правильно ли она расположена по высоте";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataBasePointOfProject));

            var iconMepCount = GetIconSource(Resources.mepCount);
            //Проверка отключения расчетов на мех. категориях
            var buttonDataEnableSystemCalculation = new PushButtonData(
                "EnableSystemCalculation",
                "п.3 Расчет инженерных систем",
                assemblyLocation,
                typeof(EnableSystemCalculation).FullName)
            {
                LargeImage = iconMepCount
            };
            buttonDataEnableSystemCalculation.ToolTip = "Проверяет отключены ли в проекте расчеты инженерных систем";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataEnableSystemCalculation));

            var iconFloor = GetIconSource(Resources.floor);
            //Проверка привязок по уровню
            var buttonDataCheckAdskFloorConcept = new PushButtonData(
                "CheckAdskFloorConcept",
                "п.5 Проверка привязок элементов к уровню",
                assemblyLocation,
                typeof(CheckAdskFloorConcept).FullName)
            {
                LargeImage = iconFloor
            };
            // The tooltip tells the user to run the command that fills ADSK_Этаж first. This
            // command relies on that parameter already being set on the elements.
            buttonDataCheckAdskFloorConcept.ToolTip = 
                "Внимание: Сначала запусти команду прописывающую ADSK_Этаж (Вкладка Ромашка).\n" +
                "Будут созданы 3д-виды с фильтром по значению ADSK_Этаж на каждый уровень в проекте.\n\n" +
                "Принцип привязки к уровню см.ниже";

            var iconToolTipImage = GetIconSource(Resources.FloorToolTip);
            // ToolTipImage is shown in Revit's expanded tooltip, below the text, when the cursor
            // stays on the item.
            buttonDataCheckAdskFloorConcept.ToolTipImage = iconToolTipImage;

            // Like the other checklist buttons, this one is stored in pushButton for the help
            // link.
            pushButton.Add(buttonCpCA.AddPushButton(buttonDataCheckAdskFloorConcept));

            var iconMirror = GetIconSource(Resources.Mirror);
            //Проверка на зеркальные двери
            var buttonDataMirroredApertures = new PushButtonData(
                "MirroredApertures",
                "п.7 Поиск зеркальных элементов",
                assemblyLocation,
                typeof(MirroredApertures).FullName)
            {
                LargeImage = iconMirror
            };
            buttonDataMirroredApertures.ToolTip = "Будет произведен поиск зеркальных элементов, которые затем можно будет посмотреть на 3д-виде\n(Окна, Двери, Префаб. марши и площадки)";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataMirroredApertures));

            var iconAperture = GetIconSource(Resources.aperture);
            //Проверка проемов
            var buttonDataDoorsAndWindows = new PushButtonData(
                "DoorsAndWindows",
                "п.8 Проверка ширины и высоты проемов",
                assemblyLocation,
                typeof(DoorsAndWindows).FullName)
            {
                LargeImage = iconAperture
            };
            buttonDataDoorsAndWindows.ToolTip = "Проверяет чтобы параметры Ширина х Высота отражали габариты проема, а Примерная высота х Примерная ширина - габариты изделия";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataDoorsAndWindows));

            var iconSlopes = GetIconSource(Resources.slopes);
            //Проверка откосов
            var buttonDataSlopes = new PushButtonData(
                "Slopes",
                "п.9 Наличие откосов",
                assemblyLocation,
                typeof(Slopes).FullName)
            {
                LargeImage = iconSlopes
            };
            buttonDataSlopes.ToolTip = "Проверяет на все ли окна есть откосы";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataSlopes));

            var iconGap = GetIconSource(Resources.gap);
            //Проверка примыкания к перекрытиям
            var buttonDataHeigthOfVertElements = new PushButtonData(
                "HeigthOfVertElements",
                "п.11 Примыкание к перекрытию вертикальных элементов",
                assemblyLocation,
                typeof(HeigthOfVertElements).FullName)
            {
                LargeImage = iconGap
            };
            buttonDataHeigthOfVertElements.ToolTip = "Подсвечивает стены, пилоны и ниши, которые не дотянуты до перекрытий";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataHeigthOfVertElements));

            var iconAxis = GetIconSource(Resources.Axis);
            //Проверка осей на дублирование
            var buttonDataDuplicationGrids = new PushButtonData(
                "CmdDuplicationGrids",
                "п.12 Проверка осей на дублирование",
                assemblyLocation,
                typeof(CmdDuplicationGrids).FullName)
            {
                LargeImage = iconAxis
            };
            buttonDataDuplicationGrids.ToolTip = "Подсвечивает дублирование осей";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataDuplicationGrids));

            var iconProjectLoc = GetIconSource(Resources.projectloc);
            //Проверка общих координат
            var buttonDataProjectAndLinkLocation = new PushButtonData(
                "ProjectAndLinkLocation",
                "п.14-15 Общие координаты проекта и связей",
                assemblyLocation,
                typeof(ProjectAndLinkLocation).FullName)
            {
                LargeImage = iconProjectLoc
            };
            buttonDataProjectAndLinkLocation.ToolTip = "Проверяет настроены ли в проекте общие координаты и подгружены ли связи по общим координатам";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataProjectAndLinkLocation));

            var iconMonolith = GetIconSource(Resources.monolith);
            //Проверка монолитных категорий
            var buttonDataMonolith = new PushButtonData(
                "CmdMonolith",
                "п.17 Монолитные конструкции",
                assemblyLocation,
                typeof(CmdMonolith).FullName)
            {
                LargeImage = iconMonolith
            };
            buttonDataMonolith.ToolTip = "Подсвечивает монолитные элементы, которые не находятся в выбранном рабочем наборе";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataMonolith));

            var iconStairs = GetIconSource(Resources.stairs);
            //Конструктив лестниц
            var buttonDataConstructStairs = new PushButtonData(
                "ConstructStairs",
                "п.18 Сборные и монолитные марши",
                assemblyLocation,
                typeof(ConstructStairs).FullName)
            {
                LargeImage = iconStairs
            };

            // Same data pattern for the stairs check. Only the blank line before the tooltip
            // differs.
            buttonDataConstructStairs.ToolTip = "Проверка маршей в проекте. Изолирует некорректные марши на виде";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataConstructStairs));

            var iconGroups = GetIconSource(Resources.groups);
            //Проверка на наличие групп с исключенными элементами
            var buttonDataGroupsWithExceptedElements = new PushButtonData(
                "GroupsWithExceptedElements",
                "п.19 Поиск групп с исключенными элементами",
                assemblyLocation,
                typeof(GroupsWithExceptedElements).FullName)
            {
                LargeImage = iconGroups
            };
            buttonDataGroupsWithExceptedElements.ToolTip = "Будет произведен поиск групп с исключенными из них элементами, которые затем можно будет посмотреть на 3д-виде";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataGroupsWithExceptedElements));

            var iconWetZone = GetIconSource(Resources.WetZone);
            //Проверка мокрых зон
            var buttonDataCmdWetZoneCheckCp = new PushButtonData(
                "CmdWetZoneCheckCp",
                "п.22 Проверка мокрых помещений",
                assemblyLocation,
                typeof(CmdWetZoneCheckCp).FullName)
            {
                LargeImage = iconWetZone
            };
            buttonDataCmdWetZoneCheckCp.ToolTip = "Поиск мокрых помещений над жилыми";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataCmdWetZoneCheckCp));

            var iconUnalingedWall = GetIconSource(Resources.unalingedWall);
            //Проверка не присоединенных стен
            var buttonDataUnalignedWalls = new PushButtonData(
                "UnalignedWalls",
                "п.23 Неприсоединенные стены",
                assemblyLocation,
                typeof(UnalignedWalls).FullName)
            {
                LargeImage = iconUnalingedWall
            };
            buttonDataUnalignedWalls.ToolTip = "Поиск стен с неприсоединенной высотой и габаритами ниже 2-х метров";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataUnalignedWalls));

            var iconFacadeCheck = GetIconSource(Resources.FacadeCheck);
            //Проверка фасадов         
            var buttonDataCmdFacadeCheck = new PushButtonData(
                "CmdFacadeCheck",
                "п.25 Проверка фасадов",
                assemblyLocation,
                typeof(CmdFacadeCheck).FullName)
            {
                LargeImage = iconFacadeCheck
            };
            buttonDataCmdFacadeCheck.ToolTip = "Под штукатурным фасадом замоделирован штукатурный утеплитель, под навесным - навесной";

            pushButton.Add(buttonCpCA.AddPushButton(buttonDataCmdFacadeCheck));
            
            var iconHostCheck = GetIconSource(Resources.HostCheck);
            //Проверка основы
            var buttonDataDoorHostCheck = new PushButtonData(
                "CmdDoorHostCheck",
                "п.30 Проверка основы",
                assemblyLocation,
                typeof(CmdDoorHostCheck).FullName)
            {
                LargeImage = iconHostCheck
            };
            buttonDataDoorHostCheck.ToolTip = "Двери, окна и витражи замоделированы в кладочном слое стены";

            // Last checklist entry. Everything added after this goes to the AR, KR or general
            // pulldowns and is not stored in pushButton.
            pushButton.Add(buttonCpCA.AddPushButton(buttonDataDoorHostCheck));

            var iconMax = GetIconSource(Resources.firstGrid);
            //Назначить первую ось всем осям в проекте
            var buttonDataGridsParameterByDefault = new PushButtonData(
                "GridsParameterByDefault",
                "Заполнить Ось по умолчанию \"1\"",
                assemblyLocation,
                typeof(GridsParameterByDefault).FullName)
            {
                LargeImage = iconMaxAll
            };
            // The AR tools and the general tools use iconMaxAll, the empty small resource image,
            // as their large icon.
            buttonDataGridsParameterByDefault.ToolTip = "Всем стенам, перекрытиям и окнам в параметр \"Оси\" будет назначено значение \"Ось 1\" ";

            // Both AR parameter tools go into the AR pulldown found or created earlier.
            ARConcrParamButton.AddPushButton(buttonDataGridsParameterByDefault);

            var iconSlopesAllElements = GetIconSource(Resources.slopes);
            //Выставить параметры откосам
            var buttonDataParametersForSlopes = new PushButtonData(
                "ParametersForSlopes",
                "Назначить параметры для откосов (стены и перекрытия)",
                assemblyLocation,
                typeof(ParametersForSlopes).FullName)
            {
                LargeImage = iconMaxAll
            };
            // The tooltip is built from concatenated strings. It lists the shared and project
            // parameters the command needs to be in the model before it runs.
            buttonDataParametersForSlopes.ToolTip = "Назначает параметры длины, площади и капельника для откосов, если они замоделированы стенами и перекрытиями\n" +
                                                    "Инструкция перед запуском:\n" +
                                                    "1.Добавьте в проект общие параметры \"ФасадОткос_Площадь\" и \"ФасадОткос_Площадь_Снизу\" для категорий стен и перекрытий из ФОП Ромашки\n" +
                                                    "2.Добавьте параметры проекта \"ПрофильКапельник\" и \"ADSK_Размер_Длина\" с типом данных \"Диаметр стержня\" (категория \"Несущие конструкции\" ";
                                                    

            // Second AR tool, added after GridsParameterByDefault, so it appears below it in the
            // AR pulldown.
            ARConcrParamButton.AddPushButton(buttonDataParametersForSlopes);
            var iconVolume = GetIconSource(Resources.Volume);
            //Расчет объема у конструкций
            var buttonDataCmdVolumeCalculation = new PushButtonData(
                    "CmdVolumeCalculation",
                    "Заполнить ELVORIA_Объем",
                    assemblyLocation,
                    typeof(CmdVolumeCalculation).FullName)
            {
                LargeImage = iconVolume
            };
            // The volume command is the only button on the KR panel.
            buttonDataCmdVolumeCalculation.ToolTip = "Заполняет параметр \"ELVORIA_Объем\" у монолитных маршей и площадок (категория - \"Лестницы\")";
            // The KR pulldown found or created earlier is the only target of the volume command.
            KRButton.AddPushButton(buttonDataCmdVolumeCalculation);

            // Both sizes are loaded because this button may be placed in a stacked group, where
            // Revit shows the 16-pixel Image rather than LargeImage.
            var shootPoint16 = GetIconSource(Resources.ShootPoint16);
            var shootPoint32 = GetIconSource(Resources.ShootPoint32);
            //Перенос точки съемки
            var buttonShootingBasePoint = new PushButtonData(
                    "ShootingBasePoint",
                    HIDDEN_TOKEN,
                    assemblyLocation,
                    typeof(ShootingBasePoint).FullName)
            {
                Image = shootPoint16,
                LargeImage = shootPoint32
            };
            // This data object is put on the ribbon only inside the domain-name block below, in
            // the stacked group. Otherwise the command is reachable only through its entry in the
            // hidden pulldown.
            buttonShootingBasePoint.ToolTip = "Перенос точки съемки к базовой точке проекта";

            var icon20 = GetIconSource(Resources.Write_32x32);

            var buttonCmdActiveView = new PushButtonData(
                "CmdSetParameterToActiveView",
                "Заполнить параметр",
                assemblyLocation,
                typeof(CmdSetParameterToActiveView).FullName)
            {
                LargeImage = iconMaxAll
            };
            
            buttonCmdActiveView.ToolTip = "Заполняет указанное значение выбранного параметра всем элементам на активном виде";
            // Help is set on the data object before it is added. The checklist buttons instead get
            // theirs after creation, through the pushButton list.
            buttonCmdActiveView.SetContextualHelp(
                new ContextualHelp(ContextualHelpType.Url, "https://help.example/concept/tools"));


            // Both general-parameter commands go into the pulldown found or created at the start of
            // OnStartup.
            generalParamsButton.AddPushButton(buttonCmdActiveView);

            var getIdData16 = GetIconSource(Resources.getId16);
            var getIdData32 = GetIconSource(Resources.getId32);
            var buttonCmdGetIdActiveView = new PushButtonData(
                "CmdGetIdActiveView",
                "Скопировать ID элементов",
                assemblyLocation,
                typeof(CmdGetIdActiveView).FullName)
            {
                LargeImage = iconMaxAll
            };
            buttonCmdGetIdActiveView.ToolTip = "Вывод Id элементов с активного вида";
            // Same help target as the parameter-fill button above.
            buttonCmdGetIdActiveView.SetContextualHelp(
                new ContextualHelp(ContextualHelpType.Url, "https://help.example/concept/tools"));

            generalParamsButton.AddPushButton(buttonCmdGetIdActiveView);

            // Runs after all checklist buttons are created, so each of the PushButtons collected
            // in pushButton receives the same checklist help link.
            foreach (var button in pushButton)
            {
                button.SetContextualHelp(
                    new ContextualHelp(ContextualHelpType.Url, "https://help.example/concept/checklist"));
            }

            // ClashesManager
            if (Environment.UserDomainName.ToLower().Contains("garsania"))
            {
                // Everything up to the end of this block runs only when the lowercased Windows
                // user domain name contains the fixed text in the condition. Other users get none
                // of these three stacked buttons and no automatic window.
                var clashManagerIcon16 = GetIconSource(Resources.ClashManager16);
                var clashManagerIcon32 = GetIconSource(Resources.ClashManager32);
                // Uses the _assemblyLocation field rather than the local variable. Both hold the
                // same path.
                var buttonClashManager = new PushButtonData(
                    "CmdShowClashManager",
                    HIDDEN_TOKEN,
                    _assemblyLocation,
                    typeof(CmdShowClashManager).FullName)
                {
                    LargeImage = clashManagerIcon32,
                    Image = clashManagerIcon16
                };
                // As with the shooting-point button, the label is the zero-width token, so in the
                // stack only the icon and this tooltip identify the button.
                buttonClashManager.ToolTip = "Поиск коллизий";


                //TORROREX manager
                var torrorexIcon16 = GetIconSource(Resources.Torrorex16);
                var torrorexIcon32 = GetIconSource(Resources.Torrorex32);
                var buttonTorrorex = new PushButtonData(
                    "TorrorexStart",
                    HIDDEN_TOKEN,
                 _assemblyLocation,
                typeof(TorrorexStart).FullName)
                {

                    Image = torrorexIcon16,
                    LargeImage = torrorexIcon32
                };
                // Revit asks this same class whether the button is enabled in the current context.
                // That means TorrorexStart also has to implement the availability interface, not only
                // the command one.
                buttonTorrorex.AvailabilityClassName = typeof(TorrorexStart).FullName;
                // The same TorrorexStart class serves both as the command and as the availability
                // check.
                buttonTorrorex.ToolTip = "TORROREX менеджер";

                // AddStackedItems with three data objects places them one above another in a
                // single column of the general panel. Each shows its 16-pixel Image, and together
                // they take the space of one large button.
                var buttons = panel.AddStackedItems(
                    buttonTorrorex, buttonClashManager, buttonShootingBasePoint
                );

                // When the stored AutoStart setting is on, the TORROREX window opens right away during
                // Revit startup. It is shown modeless, so startup does not wait for it to close.
                if (Settings.Default.AutoStart)
                {
                    // The window is created on Revit's UI thread during OnStartup. This block is
                    // the only place in this file where it opens on its own.
                    var torrorexManagerWin = new TorrorexWindow();
                    torrorexManagerWin.Show();
                }

            }


            // Startup reports success even when tab creation or a view-event update failed
            // silently in the catches above.
            return Result.Succeeded;
        }

        /// <summary>
        /// Looks up a panel by exact name on the given tab. It returns null when the name is not
        /// found, and the catch also turns an exception from GetRibbonPanels into null, for example
        /// when the tab does not exist. Every caller pairs it with CreateRibbonPanel through ??.
        /// </summary>
        private static RibbonPanel FindPanel(UIControlledApplication app, string tabName, string panelName)
        {
            try
            {
                // Comparison is exact and case-sensitive. "Ромашка. АР" and "Ромашка.АР" would
                // count as different panels.
                return app.GetRibbonPanels(tabName).FirstOrDefault(p => p.Name == panelName);
            }
            catch
            {
                return null; // в этой вкладке такой панели ещё нет
            }
        }

        /// <summary>
        /// Adds one entry per command to the given pulldown, in the order of these calls. Each
        /// label is the current group prefix plus the tool text, for example "Чек-лист BIM:" + "
        /// п.1 Проверка уровней" gives "Чек-лист BIM: п.1 Проверка уровней".
        /// </summary>
        private void GetHideButtonConcept(PulldownButton pan)
        {
            var label = "Чек-лист BIM:";
            // The internal names match those used for the visible buttons. That causes no clash
            // only because this pulldown lives on the separate section-choice panel.
            CreateHideButton(pan, "CmdFullCheckConcept", typeof(CmdFullCheckConcept), label + " Полный отчёт по модели");
            CreateHideButton(pan, "LevelsManagerCmd", typeof(LevelsManagerCmd), label + " п.1 Проверка уровней");
            CreateHideButton(pan, "BasePointOfProject", typeof(BasePointOfProject), label + " п.2 Расположение базовой точки");
            CreateHideButton(pan, "EnableSystemCalculation", typeof(EnableSystemCalculation), label + " п.3 Расчёт инженерных систем");
            CreateHideButton(pan, "CheckAdskFloorConcept", typeof(CheckAdskFloorConcept), label + " п.5 Привязка элементов к уровню");
            CreateHideButton(pan, "MirroredApertures", typeof(MirroredApertures), label + " п.7 Зеркальные элементы");
            CreateHideButton(pan, "DoorsAndWindows", typeof(DoorsAndWindows), label + " п.8 Ширина / высота проёмов");
            CreateHideButton(pan, "Slopes", typeof(Slopes), label + " п.9 Наличие откосов");
            CreateHideButton(pan, "HeigthOfVertElements", typeof(HeigthOfVertElements), label + " п.11 Примыкание вертикальных элементов");
                CreateHideButton(pan, "CmdDuplicationGrids", typeof(CmdDuplicationGrids), label + " п.12 Дублирование осей");
                CreateHideButton(pan, "ProjectAndLinkLocation", typeof(ProjectAndLinkLocation), label + " п.14-15 Общие координаты");
                CreateHideButton(pan, "CmdMonolith", typeof(CmdMonolith), label + " п.17 Монолитные конструкции");
            CreateHideButton(pan, "ConstructStairs", typeof(ConstructStairs), label + " п.18 Сборные / монолитные марши");
            CreateHideButton(pan, "GroupsWithExceptedElements", typeof(GroupsWithExceptedElements), label + " п.19 Группы с исключениями");
                CreateHideButton(pan, "CmdWetZoneCheckCp", typeof(CmdWetZoneCheckCp), label + " п.22 Мокрые помещения");
                CreateHideButton(pan, "UnalignedWalls", typeof(UnalignedWalls), label + " п.23 Неприсоединённые стены");
                CreateHideButton(pan, "CmdFacadeCheck", typeof(CmdFacadeCheck), label + " п.25 Проверка фасадов");
            CreateHideButton(pan, "CmdDoorHostCheck", typeof(CmdDoorHostCheck), label + " п.30 Проверка основы");


            // The prefix is reassigned for each group, so later entries read with the AR, KR or
            // general group name instead of the checklist prefix.
            label = "Инструменты АР:";
            CreateHideButton(pan, "GridsParameterByDefault", typeof(GridsParameterByDefault), label + " Заполнить «Ось» по умолчанию");
              CreateHideButton(pan, "ParametersForSlopes", typeof(ParametersForSlopes), label + " Параметры для откосов");

            label = "Инструменты КР:";
                CreateHideButton(pan, "CmdVolumeCalculation", typeof(CmdVolumeCalculation), label + " Заполнить ELVORIA_Объём");

            label = "Общие параметры:";
            // ShootingBasePoint is listed here for every user, while its visible stacked button
            // exists only inside the domain-name block.
            CreateHideButton(pan, "ShootingBasePoint", typeof(ShootingBasePoint), label + " Перенос точки съёмки");
            CreateHideButton(pan, "CmdSetParameterToActiveView", typeof(CmdSetParameterToActiveView), label + " Заполнить параметр на активном виде");
                CreateHideButton(pan, "CmdGetIdActiveView", typeof(CmdGetIdActiveView), label + " Скопировать ID элементов");

            label = "Общие инструменты:";
            // The clash manager and TorrorexStart entries are added here unconditionally, so users
            // outside the domain-name block can still reach these commands through the hidden
            // pulldown.
            CreateHideButton(pan, "CmdShowClashManager", typeof(CmdShowClashManager), label + " Clash-Manager");
            CreateHideButton(pan, "TorrorexStart", typeof(TorrorexStart), label + " TORROREX-менеджер");
        }

        /// <summary>
        /// Builds the PushButtonData from the type's FullName and the add-in's path. No icon or
        /// tooltip is set, so the entry shows only its text label.
        /// </summary>
        private void CreateHideButton(PulldownButton pan, string cmd, Type type, string name)
        {
            pan.AddPushButton(new PushButtonData(cmd, name, _assemblyLocation, type.FullName));
        }

        //невидимая кнопка (для разрабов)
        private void CreateHideButton(PulldownButton pan, string cmd, string type, string name)
        {
            // Same as the overload above, but the class name is passed through as given, with no
            // type reference to check it against.
            pan.AddPushButton(new PushButtonData(cmd, name, _assemblyLocation, type));
        }

        /// <summary>
        /// Adds a combo box member whose internal name and visible text are both the given string.
        /// Image is explicitly null, so the member shows text only. Two calls with the same text
        /// would give two members with the same name.
        /// </summary>
        private static void AddSectionItem(ComboBox cb, string text)
        {
            var data = new ComboBoxMemberData(text, text)
            {
                Image = null
            };
            cb.AddItem(data);
        }
    }
}
