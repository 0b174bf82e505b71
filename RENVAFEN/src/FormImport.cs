namespace RENVAFEN
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Windows.Forms;

  using DC.GUI;
  using TALDAVIA.DC;
  using global::RENVAFEN.GUI;

  /// <summary>
  /// Last wizard page: writes the selection and shows the importer's messages and progress. Cancel
  /// stops a running export; after it, Finish and Cancel close the wizard.
  /// </summary>
  public class FormImport : FormWizardBase
  {
    private readonly RENVAFEN _main;
    private ListBox _messages;
    private ProgressBar _progress;
    private bool _running;
    private Exception _lastException;

    public FormImport(RENVAFEN main)
    {
      this._main = main;
      this.InitializeComponent();
      this.Header = "Export";
    }

    /// <summary>
    /// Write the selection through a new writer of the given type.
    /// </summary>
    /// <returns>True when every selected entity was written.</returns>
    public bool Run(Type writerType, IList<IParameter> parameters)
    {
      bool success = false;
      Exception error = null;
      this._messages.Items.Clear();
      this._progress.Value = 0;
      this._lastException = null;
      this.Header = "Exporting the data...";
      this._running = true;
      this[ButtonIndex.Previous].Enabled = false;
      this[ButtonIndex.Finish].Enabled = false;
      try
      {
        success = this._main.Export(writerType, parameters, this.OnProgress);
      }
      catch (Exception e)
      {
        error = e;
        this.OnProgress(0, 0, "ERROR: ", e);
      }
      finally
      {
        this._running = false;
        this[ButtonIndex.Previous].Enabled = true;
        this[ButtonIndex.Finish].Enabled = true;
      }

      if (error != null)
      {
        this.Header = "The export failed";
        OblaNix.ShowError(error.Message, error);
      }
      else if (this._main.Connection.ImportCancelled)
      {
        this.Header = "The export was cancelled";
        OblaNix.ShowWarning("The export was cancelled; not all data has been written.");
      }
      else if (!success)
      {
        this.Header = "The export failed";
        OblaNix.ShowError("Not all data could be exported; the messages on this page tell what went wrong.", this._lastException);
      }
      else
      {
        this.Header = "The export is done";
      }
      return success;
    }

    private bool OnProgress(int progress, int count, string message, Exception exception = null, bool cancel = false)
    {
      if (!string.IsNullOrEmpty(message))
      {
        this._messages.Items.Add(exception == null ? message : message + exception.Message);
        this._messages.TopIndex = this._messages.Items.Count - 1;
      }
      if (exception != null)
      {
        this._lastException = exception;
      }
      if (progress > 0)
      {
        this._progress.Value = Math.Min(progress, this._progress.Maximum);
      }
      else if (progress < 0)
      {
        this._progress.Value = this._progress.Maximum;
      }
      // Let the page draw itself and Cancel be clicked while the export runs.
      Application.DoEvents();
      return !this._main.Connection.ImportCancelled;
    }

    public override void OnCancelClick(object sender, EventArgs eventArgs)
    {
      if (this._running)
      {
        this._main.Connection.ImportCancelled = true;
        return;
      }
      base.OnCancelClick(sender, eventArgs);
    }

    public override void OnFinishClick(object sender, EventArgs eventArgs)
    {
      base.OnCancelClick(sender, eventArgs);
    }

    private void InitializeComponent()
    {
      this._messages = new ListBox();
      this._progress = new ProgressBar();
      this.SuspendLayout();
      // 
      // _messages
      // 
      this._messages.HorizontalScrollbar = true;
      this._messages.IntegralHeight = false;
      this._messages.Location = new Point(8, 117);
      this._messages.Name = "_messages";
      this._messages.Size = new Size(620, 258);
      this._messages.TabIndex = 5;
      // 
      // _progress
      // 
      this._progress.Location = new Point(8, 383);
      this._progress.Name = "_progress";
      this._progress.Size = new Size(620, 22);
      this._progress.TabIndex = 6;
      // 
      // FormImport
      // 
      this.ClientSize = new Size(634, 455);
      this.Controls.Add(this._messages);
      this.Controls.Add(this._progress);
      this.Name = "FormImport";
      this.Text = "RENVAFEN";
      this.ResumeLayout(false);
    }
  }
}
