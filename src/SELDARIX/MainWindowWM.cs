/*
 * Builds the main window's view model by wiring storage, settings, template handling and a test
 * text object in one constructor. StorageWorks comes first because its paths feed the settings
 * load and the template objects. A single TemplateWork is shared by the view and the controller,
 * so both act on the same template state.
 */
using ReportsTemplatesWorks;
using System;

namespace SELDARIX
{
    public class MainWindowWM
    {
        public SeldaRix_Works SeldaRix { get; set; }
        public ReportsTemplatesWorks.FormMainTemplateControls TemplateControls { get; set; }

        public TemplateWorkView TemplateWorkView { get; set; }

        public TemplateWorkController TemplateWorkController { get; set; }

        public TestText TestText { get; set; }

        public StorageWorks StorageWorks;

        public MainWindowWM()
        {


            StorageWorks = new StorageWorks(System.OperatingSystem.IsLinux(), null, "ZALLARO-VV-Avalonia", null);

            // Settings are loaded from the app data path before any template objects are created.
            AvaloniaSettingsService.Load(StorageWorks.AppDataStorage_Path);

            TemplateControls = new FormMainTemplateControls();
            SeldaRix = new SeldaRix_Works(StorageWorks, null);
            TemplateWork templateWork = new TemplateWork(SeldaRix, StorageWorks.GetCurrentVersionAsString(), StorageWorks.AppDataStorageReports_Path, StorageWorks.AppDataStorageLabels_FilePath);
            TemplateWorkView = new TemplateWorkView(templateWork, 1, StorageWorks.AppDataStorageLabels_FilePath);
            // Gives the view the same FormMainTemplateControls instance that this view model
            // exposes.
            TemplateWorkView.TemplateControlsLink = TemplateControls;


            // The controller receives the same TemplateWork as the view, not a copy.
            TemplateWorkController = new TemplateWorkController(templateWork, TemplateWorkView);
            TestText = new TestText();



        }





    }
}
