using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace UrbiUpComponent
{
    /// <summary>
    /// Shows the Avanzamento dialog on its own thread. The public methods marshal every change
    /// through Invoke, so callers on other threads never touch the controls directly.
    /// </summary>
    class FinestraAvanzamento
    {
        private Avanzamento av;
        delegate void setMassimo(int valore, String titolo);
        delegate void setValore(int valore);
        private Thread t;
        /// <summary>
        /// Set to 1 by av_HandleCreated. startThread reads it under the lock to skip waiting when
        /// the handle already exists.
        /// </summary>
        private int attesa; //Se a 1 allora non attende attesa risposta da thread

        public FinestraAvanzamento()
        {

        }

        void run()
        {
            Form f = new Form();
            av.progressBar1.Minimum = 0;
            av.progressBar1.Value = 0;
            av.progressBar1.Step = 1;
            // A 1x1 owner form is placed off screen. Only the dialog shown over it is meant to be
            // seen.
            f.Size = new Size(1, 1);
            f.StartPosition = FormStartPosition.Manual;
            Rectangle schermi = SystemInformation.VirtualScreen;
            f.Location = new Point(schermi.Bottom + 10, schermi.Right + 10); //Posiziona il form fuori dallo schermo            
            f.Show();
            f.Focus();
            f.ShowInTaskbar = false;
            f.BringToFront();
            f.TopMost = true;
            av.StartPosition = FormStartPosition.CenterScreen;
            // ShowDialog blocks this thread until the dialog closes; then both forms are released
            // and the thread ends.
            av.ShowDialog(f);
            av.Dispose();
            f.Close();
        }

        /// <summary>
        /// Imposta il massimo della barra di avanzamento
        /// </summary>
        /// <param name="valore">Massimo</param>
        /// <param name="titolo">Titolo da visualizzare su barra</param>
        public void impostaMassimo(int valore, String titolo)
        {
            // Invoke needs the dialog's handle, which is why startThread waits for HandleCreated
            // before returning.
            av.Invoke(new setMassimo(impostaMax), valore, titolo);
        }

        private void impostaMax(int valore, String titolo)
        {
            // The Maximum is set before Value is reset, so a new maximum smaller than the old
            // value cannot leave Value out of range.
            av.progressBar1.Maximum = valore;
            av.progressBar1.Value = 0;
            av.progressBar1.Minimum = 0;
            av.label1.Text = titolo;
        }

        /// <summary>
        /// Esegue un passo di avanzamento
        /// </summary>
        public void eseguiPasso()
        {
            av.Invoke(new Action(av.progressBar1.PerformStep));
        }

        /// <summary>
        /// Imposta un valore qualsiasi alla barra di avanzamento
        /// </summary>
        /// <param name="valore"></param>
        public void impostaValore(int valore)
        {
            av.Invoke(new setValore(settaValore), valore);
        }

        private void settaValore(int valore)
        {
            av.progressBar1.Value = valore;
        }

        /// <summary>
        /// Stop del thread attualmente in esecuzione.
        /// </summary>
        public void stopThread()
        {
            try
            {
                // If the handle was never created or is already gone, there is nothing to close.
                // An InvalidOperationException from a window closing during the call is ignored.
                if (av.IsHandleCreated)
                {
                    av.Invoke(new Action(av.Close));
                }
            }
            catch (InvalidOperationException)
            {
                //Non faccio niente
            }

            //Se non va bloccato si verificano diversi problemi...non capisco perchè, forse pericoli di race condition
            do { } while (t.IsAlive);
        }

        public Thread startThread()
        {
            Thread t1 = new Thread(new ThreadStart(this.run));
            // av and its handler are set up before Start, so the event cannot fire before it is
            // hooked.
            av = new Avanzamento();
            av.HandleCreated += new EventHandler(av_HandleCreated);
            t1.Start();
            lock (av)
            {             
                //Se il thread è partito e ha già terminato l'esecuzione non aspetta :-)
                if (attesa == 0)
                {
                    // Waits for the pulse from HandleCreated, at most 10 seconds. After a timeout,
                    // the methods that call Invoke can fail if the handle still does not exist.
                    Monitor.Wait(av, 10000); //Waits a maximum of 10 seconds
                }
                // Reset so that a later startThread call waits again.
                attesa = 0;
            }
            this.t = t1;
            return t1;
        }

        void av_HandleCreated(object sender, EventArgs e)
        {
            lock (av)
            {
                // The increment and the pulse run under the same lock as the check in startThread,
                // so a handle created before the wait starts is still seen.
                Interlocked.Increment(ref attesa);
                Monitor.Pulse(av);
            }
        }
    }
}
