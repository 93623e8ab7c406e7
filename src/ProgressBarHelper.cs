using ApartmentParameters.Windows;
using System.Threading;
using System.Windows.Threading;

namespace Concept
{
    public class ProgressBarHelper
    {
        protected ProgressWindow ProgWindow { get; set; }
        protected Thread ProgThread { get; set; }

        /// <summary>
        /// The window lives on its own STA thread with its own dispatcher, so it stays responsive
        /// while Revit's thread is busy.
        /// </summary>
        public ProgressBarHelper() 
        {
            ProgThread = new Thread(() => 
            {
                ProgWindow = new ProgressWindow("Старт процесса", 100);
                
                Dispatcher.Run();
            });
            ProgThread.SetApartmentState(ApartmentState.STA);
            ProgThread.Start();

            // Blocks until the thread has built the window; without this wait, the first calls
            // would find no window and do nothing.
            while (ProgWindow == null)
            {
                Thread.Sleep(10);
            }
        }

        // Создает окно с прогрессом выполнения процесса
        // При первом запуске класса окно создается скрытым
        // Все последующие вызовы лишь обновляют тексты окна прогресса и показывают его
        public void CreateProcess(string processName, int maxIters)
        {
            // Every call is marshalled through the window's dispatcher, because WPF objects may
            // only be touched on the thread that created them.
            if (ProgWindow != null)
            {
                ProgWindow.Dispatcher.Invoke(() => ProgWindow.ResetProgress());
                ProgWindow.Dispatcher.Invoke(() => ProgWindow.SetLabel(processName));
                ProgWindow.Dispatcher.Invoke(() => ProgWindow.SetMaxProgress(maxIters));
                ProgWindow.Dispatcher.Invoke(() => ProgWindow.Show());
            }
        }

        // Переводит прогресс на один шаг
        public void Next()
        {
            if (ProgWindow != null) ProgWindow.Dispatcher.Invoke(() => ProgWindow.UpdateProgress());
        }

        // Закрывает окно прогресса
        public void Close()
        {
            if (ProgWindow != null) ProgWindow.Dispatcher.Invoke(() => ProgWindow.CloseForm());
        }
    }
}
