/*
 * Thin facade over TemplateWork. It forwards start, stop and pause, and exposes the running flags.
 * Resume takes its tab and row from TemplateWorkView and continues from that point.
 */
namespace SELDARIX;

public class TemplateWorkController
{
    private TemplateWork TemplateWork;
    private TemplateWorkView TemplateWorkView;

    public TemplateWorkController(TemplateWork templateWorkLink, TemplateWorkView templateWorkView)
    {
        TemplateWork = templateWorkLink;
        TemplateWorkView = templateWorkView;
    }

    public bool IsRunning => TemplateWork.IsRunning;
    public bool IsStarted => TemplateWork.IsStarted;
    public bool IsRunningOrStarted => TemplateWork.IsRunning || TemplateWork.IsStarted;

    public void Start()
    {
        TemplateWork.Start();   // вызов старта
    }

    public void Stop()
    {
        TemplateWork.Stop();   // вызов остановки
    }

    public void Pause()
    {
        TemplateWork.Pause();   // вызов паузы
    }

    public void Resume()    // метод продолжения
    {
        TemplateWork.Tab currentTab = TemplateWorkView.GetCurrentTab();
        int currentPoint = TemplateWorkView.GetCurrentSelectedPoint();
        // A row index of -1 means nothing is selected, and then Resume silently does nothing.
        if (currentPoint > -1)
            TemplateWork.Resume(currentTab, currentPoint);
    }
}
