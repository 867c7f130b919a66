/*
 * Drives MainForm through xUnit facts, each working in a fresh temporary folder that the
 * constructor creates and Dispose deletes along with any form. Facts write small .pas files and
 * list them by simulating Enter in the folder box. They then either click Converter and pump
 * messages until the background worker re-enables Fechar, or call the private ConvertAndExportFast
 * directly through reflection. Controls are looked up by name among the form's direct children, so
 * renaming or nesting a control breaks the lookups.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PasToCsvConverter.Tests
{
  public class MainFormTests : IDisposable
  {
    /// <summary>
    /// xUnit builds a new instance for each fact, so every fact gets its own random folder.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private MainForm form;

    public MainFormTests()
    {
      Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
      if (form != null) { form.Dispose(); }
      // The recursive delete also removes every .csv written beside the .pas files.
      Directory.Delete(folder, true);
    }

    // The form lists the folder as Enter in the folder box does. BackgroundWorker posts its
    // events through the context in place when it starts, so the form's own goes in first.
    private void OpenFolder()
    {
      SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
      form = new MainForm();
      form.Show();
      Get<TextBox>("folderTextBox").Text = folder;
      // The handler is invoked directly with a null sender and a carriage return, the character
      // Enter produces.
      Call("folderTextBox_KeyPress", null, new KeyPressEventArgs('\r'));
    }

    private T Get<T>(string name) where T : Control
    {
      // Returns null when no direct child has this name, which shows up later as a
      // NullReferenceException rather than here.
      return (T)form.Controls[name];
    }

    private object Call(string method, params object[] args)
    {
      // If the method has overloads, GetMethod throws AmbiguousMatchException; exceptions raised
      // inside it arrive wrapped in TargetInvocationException.
      return typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
    }

    private string WritePas(string name, params string[] lines)
    {
      string file = Path.Combine(folder, name);
      // Lines are joined with \n and end with one, so the files have Unix line endings and a
      // trailing newline.
      File.WriteAllText(file, string.Join("\n", lines) + "\n");
      return file;
    }

    // Pumps the form's messages until RunWorkerCompleted has enabled Fechar again.
    private void WaitForWorker()
    {
      // The 60 second cap keeps a hung worker from stalling the run; the assertion after the loop
      // then reports it.
      DateTime end = DateTime.Now.AddSeconds(60);
      while (!Get<Button>("closeButton").Enabled && DateTime.Now < end)
      {
        // DoEvents lets the worker's posted callbacks run on this thread.
        Application.DoEvents();
        Thread.Sleep(10);
      }
      Assert.True(Get<Button>("closeButton").Enabled, "the worker did not end");
    }

    // Returns { ok, excel2003Flag, exception } of ConvertAndExportFast.
    private object[] ConvertFast(string file, bool removeEmptyCols)
    {
      // Reuses the form from OpenFolder if there is one; the direct call needs no folder listing
      // or shown window.
      form = form ?? new MainForm();
      // The last two slots are out or ref parameters; Invoke writes their final values back into
      // args, which is why args[2] and args[3] are read after the call.
      object[] args = { file, removeEmptyCols, false, null };
      bool ok = (bool)Call("ConvertAndExportFast", args);
      return new object[] { ok, args[2], args[3] };
    }

    [Fact]
    public void EnterListsThePasFilesAllChecked()
    {
      string a = WritePas("a.pas", "x");
      string b = WritePas("b.pas", "x");
      WritePas("c.txt", "x");
      OpenFolder();

      CheckedListBox list = Get<CheckedListBox>("checkedListBox1");
      // Only .pas files are listed. The listing order isn't asserted, so it is sorted here.
      Assert.Equal(new[] { a, b }, list.Items.Cast<string>().OrderBy(f => f));
      Assert.Equal(2, list.CheckedItems.Count);
      Assert.Equal(CheckState.Checked, Get<CheckBox>("selectAllCheckBox").CheckState);
      Assert.True(Get<Button>("convertButton").Enabled);

      File.Delete(a);
      File.Delete(b);
      // With both files gone, re-entering shows the invalid-folder message as the only, unchecked
      // item.
      Call("folderTextBox_KeyPress", null, new KeyPressEventArgs('\r'));
      Assert.Equal(new[] { "A pasta é inválida ou não existe..." }, list.Items.Cast<string>());
      Assert.Empty(list.CheckedItems);
      Assert.False(list.Enabled);
      Assert.False(Get<Button>("convertButton").Enabled);
    }

    [Fact]
    public void SelectAllTogglesEveryFile()
    {
      WritePas("a.pas", "x");
      WritePas("b.pas", "x");
      OpenFolder();
      CheckedListBox list = Get<CheckedListBox>("checkedListBox1");
      CheckBox selectAll = Get<CheckBox>("selectAllCheckBox");

      // Starting from all checked, a click unchecks every item.
      Call("selectAllCheckBox_Click", selectAll, EventArgs.Empty);
      Assert.Empty(list.CheckedItems);
      Assert.Equal(CheckState.Unchecked, selectAll.CheckState);

      list.SetItemChecked(0, true);
      // Checking one of two items makes the box indeterminate; a click from that state checks all.
      Assert.Equal(CheckState.Indeterminate, selectAll.CheckState);
      Call("selectAllCheckBox_Click", selectAll, EventArgs.Empty);
      Assert.Equal(2, list.CheckedItems.Count);
      Assert.Equal(CheckState.Checked, selectAll.CheckState);

      // The box follows the list as items change, not only on clicks.
      list.SetItemChecked(1, false);
      Assert.Equal(CheckState.Indeterminate, selectAll.CheckState);
      list.SetItemChecked(0, false);
      Assert.Equal(CheckState.Unchecked, selectAll.CheckState);
      list.SetItemChecked(0, true);
      list.SetItemChecked(1, true);
      Assert.Equal(CheckState.Checked, selectAll.CheckState);
    }

    [Fact]
    public void ConverterWritesACsvBesideEachFile()
    {
      // a.pas uses Portuguese day and month names, b.pas English ones and a one-number column
      // line, and both must convert. Each h line starts a row: the date from the header plus the h
      // time, e.g. 03/08/2013 20:31:39, then one value per title.
      string a = WritePas("a.pas", "Sab Ago 03 20:31:39 2013", "c 2 0", "Temp", "Umid", "h 20:31:39", "21.5", "60");
      string b = WritePas("b.pas", "Sat Aug 10 08:00:00 2013", "c 1", "Temp", "h 08:00:00", "19", "h 08:01:00", "20");
      OpenFolder();

      Get<Button>("convertButton").PerformClick();
      WaitForWorker();

      // The output path is the input path plus .csv, with semicolons between fields and Data e
      // Hora first.
      Assert.Equal(new[] { "Data e Hora;Temp;Umid", "03/08/2013 20:31:39;21.5;60" }, File.ReadAllLines(a + ".csv"));
      Assert.Equal(new[] { "Data e Hora;Temp", "10/08/2013 08:00:00;19", "10/08/2013 08:01:00;20" }, File.ReadAllLines(b + ".csv"));
      Assert.Equal("2 foram convertidos com sucesso", Get<Label>("resultLabel").Text);
    }

    [Fact]
    public void CsvRules()
    {
      // Values ending in * are written as empty cells, column B holds only such values, and the
      // last h line has one value for three titles.
      string file = WritePas("a.pas", "Sab Ago 03 20:31:39 2013", "c 3 0", "A", "B", "C",
        "h 10:00:00", "1*", "2*", "3", "h 10:00:01", "4", "5*", "6", "h 10:00:02", "7");

      object[] result = ConvertFast(file, true);
      Assert.True((bool)result[0]);
      Assert.False((bool)result[1]);
      // With removeEmptyCols, B is dropped because every cell in it is empty, and the short
      // 10:00:02 row is not written.
      Assert.Equal(new[] { "Data e Hora;A;C", "03/08/2013 10:00:00;;3", "03/08/2013 10:00:01;4;6" }, File.ReadAllLines(file + ".csv"));

      // Without removeEmptyCols, B stays as a column of empty cells.
      ConvertFast(file, false);
      Assert.Equal(new[] { "Data e Hora;A;B;C", "03/08/2013 10:00:00;;;3", "03/08/2013 10:00:01;4;;6" }, File.ReadAllLines(file + ".csv"));

      string[] titles = Enumerable.Range(1, 257).Select(i => "T" + i).ToArray();
      string wide = WritePas("wide.pas", new[] { "Sab Ago 03 20:31:39 2013", "c 257 0" }.Concat(titles).Concat(new[] { "h 10:00:00" }).Concat(titles).ToArray());
      // 257 data columns is more than the 256 columns of an Excel 2003 sheet, so the Excel 2003
      // flag must come back true.
      Assert.True((bool)ConvertFast(wide, true)[1]);
    }

    [Fact]
    public void ErrorsReachTheResultLabel()
    {
      // a.pas has no date line, and its exception message is the text the label shows.
      WritePas("a.pas", "c 1 0", "Temp", "h 10:00:00", "1");
      WritePas("b.pas", "Sab Ago 03 20:31:39 2013", "c 1 0", "Temp", "h 10:00:00", "1");
      OpenFolder();

      Get<Button>("convertButton").PerformClick();
      WaitForWorker();
      Assert.True(Get<Label>("resultLabel").Visible);
      Assert.Equal("Não há informação de data no arquivo", Get<Label>("resultLabel").Text);

      // An x in place of c leaves the column line unrecognized; the failure comes back as false
      // with the exception in the out slot, not thrown.
      string file = WritePas("c.pas", "Sab Ago 03 20:31:39 2013", "x 1 0", "Temp", "h 10:00:00", "1");
      object[] result = ConvertFast(file, false);
      Assert.False((bool)result[0]);
      Assert.Equal("Não há informação das colunas no arquivo", ((Exception)result[2]).Message);
    }

    [Fact]
    public void CancelarStopsTheBatchBetweenFiles()
    {
      // Under 65.536 samples, so that no Excel 2003 message blocks the run when Cancelar fails.
      string[] samples = Enumerable.Range(0, 60000).SelectMany(i => new[] { "h 10:00:00", "1" }).ToArray();
      WritePas("a.pas", new[] { "Sab Ago 03 20:31:39 2013", "c 1 0", "Temp" }.Concat(samples).ToArray());
      WritePas("b.pas", new[] { "Sab Ago 03 20:31:39 2013", "c 1 0", "Temp" }.Concat(samples).ToArray());
      OpenFolder();
      CheckedListBox list = Get<CheckedListBox>("checkedListBox1");

      Get<Button>("convertButton").PerformClick();
      // Closing is refused while the worker runs, so the form stays visible.
      form.Close();
      Assert.True(form.Visible);
      // Cancelling stops the batch before the second file and shows no result.
      Get<Button>("cancelButton").PerformClick();
      WaitForWorker();

      Assert.False(Get<Label>("resultLabel").Visible);
      Assert.False(File.Exists(list.Items[1] + ".csv"));
    }

    [Fact]
    public void RemoveDiacriticsStripsAccents()
    {
      // Accents are removed and the base letters kept, as á becomes a and ç becomes c.
      Assert.Equal("Sab Acao", MainForm.RemoveDiacritics("Sáb Ação"));
    }
  }
}
