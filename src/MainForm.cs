using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PasToCsvConverter
{
  public class MainForm : Form
  {
    public MainForm()
    {
      InitializeComponent();
    }

    private bool suspendChecked = false; // Esta variavel é usada para ignorar o evento ItemCheck enquanto todos os itens são marcados/desmarcados
    private IContainer components;
    private TextBox folderTextBox;
    private Button openButton;
    private CheckedListBox checkedListBox1;
    private Button convertButton;
    private Button closeButton;
    private Label resultLabel;
    private BackgroundWorker convertBackgroundWorker;
    private ProgressBar progressBar1;
    private Button cancelButton;
    private FolderBrowserDialog folderBrowserDialog;
    private CheckBox selectAllCheckBox;
    private CheckBox removeColsCheckBox;
    private ToolTip toolTip1;

    // Impede o fechamento do formulário enquanto o BackgroundWorker estiver ocupado
    private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Closing is refused while a conversion runs, so the worker never outlives its form.
      if (convertBackgroundWorker.IsBusy)
      {
         e.Cancel = true;
      }
    }

    private void convertBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      object[] args = (object[])e.Argument;
      string[] files = (string[])args[0];
      bool removeEmptyCols = (args.Length > 1 ? (bool)args[1] : false);

      bool excel2003Flag = false;
      int count = 0, done = 0;
      Exception lastException = null;
      TimeSpan avarage = TimeSpan.Zero;

      foreach (string file in files)
      {
        // Cancellation is checked before and after each file, so a file already being converted
        // always finishes.
        if (convertBackgroundWorker.CancellationPending) { e.Cancel = true; break; }
        
        DateTime start = DateTime.Now;

        // Se o arquivo não existir, isso indica um erro na lista
        FileInfo fileInfo = new FileInfo(file);
        if (!fileInfo.Exists)
        {
          lastException = new FileNotFoundException("O arquivo a ser convertido não existe", file);
        }

        // Chama a função de conversão, que agora foi combinada em um único passo
        bool ok = ConvertAndExportFast(file, removeEmptyCols, ref excel2003Flag, out lastException);

        // Verifica se a função retornou verdadeiro
        if (ok) { done++; }

        TimeSpan ts = DateTime.Now - start;

        if (convertBackgroundWorker.CancellationPending) { e.Cancel = true; break; }
        
        // Se houver alguma exceção, não prossegue
        if(!ok && lastException != null)
        {
          // Any failed file ends the whole batch and reaches RunWorkerCompleted as e.Error. Files
          // converted before it stay on disk.
          throw lastException;
        }

        if (avarage != TimeSpan.Zero)
        {
          // Calcula a media
          avarage = TimeSpan.FromMilliseconds((avarage.TotalMilliseconds + ts.TotalMilliseconds) / 2);
        }
        else
        {
          avarage = ts;
        }

        count++; // Conta a quantidade de arquivos que foi tratado
        // Progress is rounded per file, e.g. 1 of 3 gives 33 and 2 of 3 gives 67.
        convertBackgroundWorker.ReportProgress((int)Math.Round(count * 100.0 / files.Length, 0));
      }

      if (e.Cancel) { return; }

      convertBackgroundWorker.ReportProgress(100);
      
      // Aguarda um pouco para exibir a barra de progresso cheia
      Thread.Sleep(1500);

      // Se tiver ao menos um arquivo convertido com sucesso retorna a quantidade de arquivos
      if (done > 0)
      {
        // The layout {int done, bool excel2003Flag} is what RunWorkerCompleted reads from
        // e.Result.
        e.Result = new object[] { done, excel2003Flag };
      }
      else // Se não, exibe a exceção que ocorreu
      {
        if (lastException != null)
        {
          throw lastException;
        }
        else
        {
          throw new Exception("ocorreu um erro insperado ao converter os dados");
        }
      }
    }

    /// <summary>
    /// This builds the whole table in memory before writing. ConvertAndExportFast streams the file
    /// twice instead.
    /// </summary>
    [Obsolete]
    private bool ConvertAndExport(string file, out Exception exception)
    {
      DateTime start = DateTime.Now;

      DataTable data = null;
      bool ok = Convert(file, out data, out exception);
      if (ok)
      {
        string file2 = file + ".csv";
        ok = Export(data, file2, out exception);
      }

      TimeSpan ts = DateTime.Now - start;
      return ok;
    }

    [Obsolete]
    private bool Convert(string file, out DataTable data, out Exception exception)
    {
      exception = null;

      // Retorna nulo logo de cara, para evitar de retornar valores blobs
      data = null;

      try
      {
        DateTime start = DateTime.Now;
        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
        using (TextReader sr = new StreamReader(fs))
        {
          // A primeira linha pode conter uma data e hora "Sab Ago 03 20:31:39 2013"
          // Verificamos se existe esse formato e obtemos a data
          string dummy = sr.ReadLine();
          DateTime datetime = DateTime.MinValue;
          string input = dummy.Replace("Sab", "Sáb");
          foreach (CultureInfo culture in new CultureInfo[] { CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, CultureInfo.InvariantCulture, CultureInfo.CreateSpecificCulture("PT-BR") })
          {
            if (DateTime.TryParseExact(input, "ddd MMM dd HH:mm:ss yyyy", culture.DateTimeFormat, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out datetime)) { break; }
          }
          if (datetime == DateTime.MinValue) { throw new Exception("Não há informação de data no arquivo"); }

          string date = datetime.ToString("dd/MM/yyyy") + " ";

          // Le a primeira linha, com os dados sobre o número de colunas
          dummy = sr.ReadLine();
          if (dummy == null) { throw new Exception("Não há dados a serem lidos no arquivo"); }

          int columns = 0, others = 0;
          string[] pcs = dummy.Split(new char[] { ' ' }, 3);
          if (pcs.Length >= 2 && pcs[0].StartsWith("c")) // Verifica se a primeira palavra começa com 'c' de colunas
          {
            int.TryParse(pcs[1], out columns);
            if (pcs.Length > 2) { int.TryParse(pcs[2], out others); }
          }
          if (columns <= 0) { throw new Exception("Não há informação das colunas no arquivo"); }

          data = new DataTable();
          data.Columns.Add("Data e Hora", typeof(string));

          // Obtém os títulos das colunas das linhas seguintes aos dados numéricos
          for (int i = 0; i < columns; i++)
          {
            dummy = sr.ReadLine();
            if (dummy == null) { break; }

            // Cria a coluna com o nome do título no data table
            string title = dummy.Trim();
            data.Columns.Add(title, typeof(string));
          }

          dummy = sr.ReadLine();
          while (dummy != null)
          {
            // Lê a linha da hora
            pcs = dummy.Split(new char[] { ' ' }, 2);
            if (!pcs[0].StartsWith("h")) { throw new Exception("Erro ao obter hora da amostra"); }

            DateTime time;
            if (!DateTime.TryParse(pcs[1], out time)) { throw new Exception("Erro ao obter hora da amostra"); }

            // Adiciona uma linha
            DataRow row = data.Rows.Add();
            row[0] = date + time.ToString("HH:mm:ss");

            // Atribui as colunas de dados na ordem em que estão no arquivo
            dummy = sr.ReadLine();
            for (int i = 0; i < columns; i++)
            {
              if (dummy == null) { break; }

              // Verifica se o valor é válido (nesse caso, concatenado com um '*' na ultima casa)
              if (dummy.Last() != '*')
              {
                row[i + 1] = dummy.Trim();
              }

              dummy = sr.ReadLine();
            }
          }
        }

        TimeSpan ts = DateTime.Now - start;

        return true; // Conseguiu tratar o CSV
      }
      catch (Exception e)
      {
        exception = e;

        // Retorna nulo logo de cara, para evitar de retornar valores blobs
        data = null;
      }
      return false;
    }

    [Obsolete]
    private bool Export(DataTable data, string destination, out Exception exception)
    {
      exception = null;

      if (data == null || string.IsNullOrEmpty(destination))
      {
        return false;
      }
      // Nothing is written unless there is at least one data column besides "Data e Hora" and at
      // least one sample.
      if (data.Columns.Count <= 1 || data.Rows.Count <= 0)
      {
        return false;
      }

      char separator = ';';
      try
      {
        DateTime start = DateTime.Now;

        // Overwrite
        if (File.Exists(destination)) { File.Delete(destination); }

        using (FileStream fs = new FileStream(destination, FileMode.Create, FileAccess.Write))
        using (TextWriter sw = new StreamWriter(fs))
        {
          if (data.Columns.Count > 0)
          {
            StringBuilder line = new StringBuilder();
            foreach (DataColumn dc in data.Columns)
            {
              line.Append(dc.ColumnName);
              line.Append(separator);
            }
            string lineStr = line.ToString().TrimEnd(new char[] { separator });
            sw.WriteLine(lineStr);
          }

          foreach (DataRow dr in data.Rows)
          {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < data.Columns.Count; i++)
            {
              // Values marked with '*' were left as DBNull by Convert and come out as empty cells.
              if (dr[i] != DBNull.Value)
              {
                line.Append(dr[i].ToString());
              }
              line.Append(separator);
            }
            string lineStr = line.ToString().TrimEnd(new char[] { separator });
            sw.WriteLine(lineStr);
          }
        }

        TimeSpan ts = DateTime.Now - start;

        return true;
      }
      catch (Exception e)
      {
        exception = e;
      }
      return false;
    }

    /// <summary>
    /// Esse método tenta unir em um só método a conversão e exportação do PAS para CSV
    /// Isso otimiza o tempo de conversão, já que ele não precisa mais processar o arquivo
    /// inteiro em memória antes de passar para o próximo passo. A conversão \o/
    /// </summary>
    /// <param name="file">Caminho do arquivo pas a ser convertido</param>
    /// <param name="removeEmptyCols">Se true, remove as colunas vazias do CSV</param>
    /// <param name="excel2003Flag">Se true, indica que um ou mais arquivos excederam os limites do anterior ao Excel 2007</param>
    /// <param name="exception">Armazena a exceção, caso ocorra algum erro</param>
    private bool ConvertAndExportFast(string file, bool removeEmptyCols, ref bool excel2003Flag, out Exception exception)
    {
      exception = null;

      // An empty path returns false with no exception. DoWork then skips the file without counting
      // it or stopping the batch.
      if (string.IsNullOrEmpty(file))
      {
        // Sai já se o caminho estiver vazio
        return false;
      }

      char separator = ';';
      try
      {
        DateTime start = DateTime.Now;

        // Obtém o caminho do novo arquivo
        string destination = file + ".csv";

        // Apaga o arquivo de destino, caso exista
        // Overwrite
        if (File.Exists(destination)) { File.Delete(destination); }

        string dateAsString = null;
        int columnCount = 0, rowCount = 0;
        bool[] checkForEmptyCols;

        // Extrai as informações essenciais como a quantidade de colunas e linhas, a data e os titulos
        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
        using (TextReader sr = new StreamReader(fs))
        {
          // A primeira linha pode conter uma data e hora "Sab Ago 03 20:31:39 2013"
          // Verificamos se existe esse formato e obtemos a data
          string dummy = sr.ReadLine();
          DateTime datetime = DateTime.MinValue;
          // The pt-BR abbreviated name for Saturday carries an accent, so the unaccented form is
          // patched before parsing.
          string input = dummy.Replace("Sab", "Sáb");
          // Cultures are tried in order and the first successful parse wins. PT-BR comes last so
          // Portuguese headers still parse on machines set to another language.
          foreach (CultureInfo culture in new CultureInfo[] { CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, CultureInfo.InvariantCulture, CultureInfo.CreateSpecificCulture("PT-BR") })
          {
            if (DateTime.TryParseExact(input, "ddd MMM dd HH:mm:ss yyyy", culture.DateTimeFormat, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out datetime)) { break; }
          }
          // TryParseExact writes DateTime.MinValue on failure, so MinValue here means no culture
          // matched.
          if (datetime == DateTime.MinValue) { throw new Exception("Não há informação de data no arquivo"); }

          // Cria a string com a data anterior ao dia e a hora na string
          dateAsString = datetime.ToString("dd/MM/yyyy") + " ";

          // Le a primeira linha, com os dados sobre o número de colunas
          dummy = sr.ReadLine();
          if (dummy == null) { throw new Exception("Não há dados a serem lidos no arquivo"); }

          int others = 0;
          // The header line looks like "c <columns> <rest>", e.g. "c 12 …" gives columnCount 12. A
          // count that does not parse stays 0 and is rejected below.
          string[] pcs = dummy.Split(new char[] { ' ' }, 3);
          if (pcs.Length >= 2 && pcs[0].StartsWith("c")) // Verifica se a primeira palavra começa com 'c' de colunas
          {
            int.TryParse(pcs[1], out columnCount);
            if (pcs.Length > 2) { int.TryParse(pcs[2], out others); }
          }
          if (columnCount <= 0) { throw new Exception("Não há informação das colunas no arquivo"); }

          // Title lines are only skipped in this pass. If there are fewer than columnCount of
          // them, the file is rejected before any data is read.
          for (int i = 0; i < columnCount; i++)
          {
            dummy = sr.ReadLine();
            if (dummy == null) { throw new Exception("Não há informação das colunas no arquivo"); }
          }

          // Inicializa o vetor que vai conter os alvos a serem checados, caso a opção esteja marcada
          checkForEmptyCols = new bool[columnCount];

          // Se a opção de remover celulas vazias estiver marcada, então faz o scan
          if (removeEmptyCols)
          {
            // Considera todas as colunas como encaixotáveis (isto é, vazias)
            for (int i = 0; i < columnCount; i++) { checkForEmptyCols[i] = true; }
            
            // Inicia o scan
            dummy = sr.ReadLine();
            // Scanning stops at the first line that is not a time marker. Only the samples before
            // that line decide which columns count as empty.
            while (dummy != null)
            {
              if (dummy.StartsWith("h", StringComparison.OrdinalIgnoreCase))
              {
                // Le a proxima linha, que contem o valor da primeira coluna
                dummy = sr.ReadLine();

                // Varre cada coluna linha por linha
                for (int i = 0; i < columnCount; i++)
                {
                  if (dummy == null) { break; }

                  // Verifica se a posição é inválida pela marcação de '*'
                  bool invalidValue = (dummy.Last() == '*');

                  // Enquanto um valor não nulo for encontrado, considera a coluna como não nula
                  if (!invalidValue && checkForEmptyCols[i])
                  {
                    // Once a column has one valid value it stays kept, whatever later samples
                    // hold.
                    checkForEmptyCols[i] = false;
                  }

                  // Le a proxima linha
                  dummy = sr.ReadLine();
                }
              }
              else
              {
                break;
              }
            }
          }
          else
          {
            // Considera todas as colunas como não encaixotáveis (isto é, não vazias)
            for (int i = 0; i < columnCount; i++)
            {
              checkForEmptyCols[i] = false;
            }
          }
        }

        // Exporta os dados para o CSV
        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
        using (FileStream fs2 = new FileStream(destination, FileMode.Create, FileAccess.Write))
        using (TextReader sr = new StreamReader(fs))
        using (TextWriter sw = new StreamWriter(fs2))
        {
          // Ignora duas linhas
          string dummy = sr.ReadLine(); // [0] Data e hora do arquivo
          dummy = sr.ReadLine(); // [1] Quantidade de colunas e outros dados

          // Cria o cabeçalho com os nomes das colunas
          StringBuilder line = new StringBuilder();
          line.Append("Data e Hora");
          line.Append(separator);

          for (int i = 0; i < columnCount; i++)
          {
            dummy = sr.ReadLine();
            if (dummy == null) { break; }

            // Verifica se a coluna deve conter algum valor. Se não foi marcado, deve valer true
            if (!removeEmptyCols || !checkForEmptyCols[i]) {
              line.Append(dummy.Trim());
              line.Append(separator);
            }
          }

          // Escreve a primeira linha
          sw.WriteLine(line.ToString().TrimEnd(new char[] { separator }));

          // Essa variavel armazena a quantidade de linhas do arquivo CSV gerado a parti do PAS
          rowCount = 0; 

          // Inicia o processamento das linhas
          dummy = sr.ReadLine();
          while (dummy != null)
          {
            // Sempre inicia uma nova linha em uma iteração inicial do loop
            line = new StringBuilder();

            // A linha a seguir deve começar com 'h', que é o prefixo para horário. O conteudo está em DateTime.
            string[] pcs = dummy.Split(new char[] { ' ' }, 2);
            if (!pcs[0].StartsWith("h")) { throw new Exception("Erro ao obter hora da amostra"); }

            // Converte a linha para DateTime em uma variável temporaria
            DateTime time;
            if (!DateTime.TryParse(pcs[1], out time)) { throw new Exception("Erro ao obter hora da amostra"); }

            // Concatena a data e cola o horário formatado na primeira coluna da linha
            line.Append(dateAsString + time.ToString("HH:mm:ss"));
            line.Append(separator);

            // Atribui as colunas de dados na ordem em que estão no arquivo
            for (int i = 0; i < columnCount; i++)
            {
              // Faz a leitura da proxima linha
              dummy = sr.ReadLine();
              if (dummy == null) { break; }

              // Verifica se a coluna deve conter algum valor. Se não foi marcado, deve valer true
              if (!removeEmptyCols || !checkForEmptyCols[i])
              {
                // Verifica se o valor é válido (nesse caso, concatenado com um '*' na ultima casa)
                if (dummy.Last() != '*')
                {
                  line.Append(dummy.Trim());
                }
                line.Append(separator);
              }
            }

            // When the file ends partway through a sample, dummy is null here and that partial row
            // is dropped rather than written with missing cells.
            if (dummy != null)
            {
              // Escreve a linha recém formatada
              sw.WriteLine(line.ToString().TrimEnd(new char[] { separator }));

              // Incrementa o contador de linhas
              rowCount++;

              // Chama novamente a leitura da linha no inicio do loop
              dummy = sr.ReadLine();
            }
          }
        }
        
        // Se a checkbox estiver marcada, recalcula a quantidade de colunas a partir do vetor checkForEmptyCols
        if (removeEmptyCols)
        {
          // Conta a quantidade de falses no vetor para obter a quantidade de colunas reais geradas no CSV
          int count = 0;
          // columnCount and rowCount count only data columns and sample lines. The "Data e Hora"
          // column and the header line are added to them in the limits checked below.
          foreach (bool value in checkForEmptyCols)
          {
            if (!value) { count++; }
          }
          columnCount = count;
        }

        // Indica se os arquivos excedem os limites para arquivos .xls anteriores ao Office 2007
        if (columnCount + 1 > 256 && !excel2003Flag)
        {
          excel2003Flag = true;
        }
        if (rowCount + 1 > 65536 && !excel2003Flag)
        {
          excel2003Flag = true;
        }
        
        TimeSpan ts = DateTime.Now - start;
        return true;
      }
      catch (Exception e)
      {
        exception = e;
        return false; // Não foi possivel converter o arquivo
      }
    }

    public static string RemoveDiacritics(string s)
    {
      string normalizedString = s.Normalize(NormalizationForm.FormD);
      StringBuilder stringBuilder = new StringBuilder();

      for (int i = 0; i < normalizedString.Length; i++)
      {
        char c = normalizedString[i];
        if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
          stringBuilder.Append(c);
      }

      return stringBuilder.ToString();
    }

    // Atualiza a barra de progresso e a label quando algo acontece no BackgroundWorker
    private void convertBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // Verifica se o usuário pediu cancelamento
      if (convertBackgroundWorker.CancellationPending)
      {
        // Coloca a barra de progresso em modo indeterminado
        progressBar1.Style = ProgressBarStyle.Marquee;
        return;
      }

      if (e.ProgressPercentage >= 0)
      {
        // Atualiza o valor da barra de progresso
        progressBar1.Value = e.ProgressPercentage;

        // Coloca a barra de progresso em modo "ativo"
        progressBar1.Style = ProgressBarStyle.Continuous;

        // Atualiza o formulário
        Application.DoEvents();
      }
      else
      {
        // Reverte a barra de progresso para modo indeterminado
        progressBar1.Style = ProgressBarStyle.Marquee;
      }
    }

    // Habilita os botões e avisa o usuário que o trabalho foi concluído
    private void convertBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Reativa a caixa de texto da pasta, o botão abrir e a lista de arquivos
      folderTextBox.Enabled = true;
      // These controls mirror the ones disabled in convertButton_Click and must be re-enabled as a
      // set.
      openButton.Enabled = true;
      checkedListBox1.Enabled = true;
      removeColsCheckBox.Enabled = true;

      // Somente ativo o botão convert se estiver pelo menos um arquivo marcado
      bool enableConvert = (checkedListBox1.CheckedItems.Count > 0);
      convertButton.Enabled = enableConvert;
      convertButton.Visible = true;

      // Reativa o botão fechar
      cancelButton.Enabled = false;
      cancelButton.Visible = false;
      closeButton.Enabled = true;

      // Atualiza a tela
      Application.DoEvents();

      // Ao final, oculta a barra de progresso
      progressBar1.Visible = false;

      // Check Cancelled and Error before Result: BackgroundWorker throws when Result is read after
      // an error or a cancellation.
      if (e.Cancelled)
      {
        // Apaga o resultado da conversão
        resultLabel.Visible = false;
        
        // Limpa as dicas da label
        toolTip1.SetToolTip(resultLabel, null);
      }
      else if (e.Error != null) // Avalia se houve algum erro
      {
        // Mostar o erro em uma label para manter o padrão de mensagens do Windows
        resultLabel.Visible = true;
        resultLabel.Text = (e.Error.Message);

        // Atualiza os tooltips
        toolTip1.SetToolTip(resultLabel, resultLabel.Text);
      }
      else if (e.Result != null)
      {
        // Obtém o resultado da conversão
        object[] results = (object[])e.Result;

        // Escreve o resultado da convesão
        resultLabel.Visible = true;
        resultLabel.Text = ((int)results[0]) + " foram convertidos com sucesso";

        // Atualiza os tooltips
        toolTip1.SetToolTip(resultLabel, resultLabel.Text);

        // Indica o atingimento dos limites impostos aos arquivos .xls feitos para Excel 2003
        if (results.Length > 1 && (bool)results[1])
        {
          MessageBox.Show(this, "Foi indentificado pelo menos um arquivo atinge os limites do Microsft Excel 2003, que exibe no máximo 65.536 linhas e 256 colunas.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
      }
      else
      {
        // Apaga o resultado da conversão
        resultLabel.Visible = false;
        
        // Limpa os tooltips
        toolTip1.SetToolTip(resultLabel, null);
      }

      this.UseWaitCursor = false;
    }

    private void openButton_Click(object sender, EventArgs e)
    {
      // Abre um dialogo para escolher a pasta dos arquivos a serem convertidos
      if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
      {
        // Joga o conteudo no campo texto
        folderTextBox.Text = folderBrowserDialog.SelectedPath;

        // Atualiza a lista de arquivos
        ListFiles();
      }
    }

    private void ListFiles()
    {
      checkedListBox1.BeginUpdate();

      // Limpa o checked list box
      checkedListBox1.Items.Clear();

      // Extrai o caminho e checa
      string path = folderTextBox.Text;

      // Varivel flags que diz ao programa se deve ou não liberar o check box do formulário
      bool allowCheckBox = false;

      // Verifica se o diretorio existe
      if (!Directory.Exists(path))
      {
        checkedListBox1.Items.Add("A pasta é inválida ou não existe...");
        checkedListBox1.SetItemChecked(0, false);
      }
      else
      {
        // Obtém todos os arquivos .pas da pasta
        IEnumerable<string> files = Directory.EnumerateFiles(path, "*.pas", SearchOption.TopDirectoryOnly);
        if (files.Count() == 0)
        {
          checkedListBox1.Items.Add("A pasta é inválida ou não existe...");
          checkedListBox1.SetItemChecked(0, false);
        }
        else
        {
          allowCheckBox = true;

          foreach (string file in files)
          {
            // Adiciona o arquivo na lista e o marca como selecionado
            int i = checkedListBox1.Items.Add(file);
            // Each SetItemChecked raises ItemCheck, which keeps selectAllCheckBox in step while
            // the list fills.
            checkedListBox1.SetItemChecked(i, true);
          }
        }
      }

      // Se não houver arquivos, desabilita o botão converter
      if (allowCheckBox)
      {
        checkedListBox1.ForeColor = SystemColors.WindowText;
        convertButton.Visible = true;
        convertButton.Enabled = true;
        cancelButton.Visible = false;
        cancelButton.Enabled = false;

        // Seleciona o checkbox caso os itens estejam selecionados
        selectAllCheckBox.Enabled = true;
        selectAllCheckBox.Checked = true;

        // Habilita e seleciona todos os checkboxes dos itens
        checkedListBox1.Enabled = true;
        removeColsCheckBox.Enabled = true;
      }
      else
      {
        checkedListBox1.ForeColor = Color.Gray;
        convertButton.Visible = true;
        convertButton.Enabled = false;
        cancelButton.Visible = false;
        cancelButton.Enabled = false;

        // Desmarca e desabilita o checkbox de seleção
        selectAllCheckBox.Enabled = false;
        selectAllCheckBox.Checked = false;

        // Desabilita os checkboxes dos itens
        checkedListBox1.Enabled = false;
        removeColsCheckBox.Enabled = false;
      }

      checkedListBox1.EndUpdate();
    }

    private void folderTextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Ignora a tecla "Return"
      if (e.KeyChar == '\r')
      {
        // Enter reloads the list from the current path, picking up files that appeared since the
        // last listing.
        e.Handled = true;

        // Atualiza a lista de arquivos
        ListFiles();
      }
    }

    private void convertButton_Click(object sender, EventArgs e)
    {
      if (convertBackgroundWorker.IsBusy) { return; }

      // Obtém o número de arquivos
      int count = checkedListBox1.CheckedItems.Count;

      // Verifica se foram selecionados ao menos um arquivo
      if (count <= 0)
      {
        MessageBox.Show(this, "Por favor, selecione ao menos um arquivo a ser convertido.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        return;
      }

      // Obtém um vetor com uma lista genérica de arquivos a serem tratados
      List<string> files = new List<string>(count);

      // Para cada arquivo selecionado, adiciona na lista de processamento
      foreach (string file in checkedListBox1.CheckedItems)
      {
        // Only file paths can be checked: the "folder is invalid" placeholder is always added
        // unchecked and the list is then disabled.
        files.Add(file);
      }

      // Desativa a caixa de texto da pasta, o botão abrir e a lista de arquivos
      folderTextBox.Enabled = false;
      openButton.Enabled = false;
      checkedListBox1.Enabled = false;
      removeColsCheckBox.Enabled = false;

      // Desativa o botão convert e exibe o de cancelar
      convertButton.Enabled = false;
      convertButton.Visible = false;
      cancelButton.Enabled = true;
      cancelButton.Visible = true;

      // Desativa o botão fechar
      closeButton.Enabled = false;

      // Oculta a label de resultado
      resultLabel.Visible = false;

      // Ativa a barra de progresso e a muda para o modo indeterminado
      progressBar1.Style = ProgressBarStyle.Marquee;
      progressBar1.Visible = true;

      // Muda o cursor para aparecer a ampulheta
      this.UseWaitCursor = true;

      // Inicia o BackgroundWorker passando o vetor de arquivos
      convertBackgroundWorker.RunWorkerAsync(new object[] { files.ToArray(), removeColsCheckBox.Checked });
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
      // Pede o cancelamento do trabalho em segundo plano
      if (convertBackgroundWorker.IsBusy)
      {
        // CancelAsync only raises a flag. The worker notices it between files, never in the middle
        // of one.
        convertBackgroundWorker.CancelAsync();
      }

      // Coloca a barra de progresso em modo indeterminado
      progressBar1.Style = ProgressBarStyle.Marquee;

      // Desativa o botão cancelar
      cancelButton.Enabled = false;
    }

    private void selectAllCheckBox_Click(object sender, EventArgs e)
    {
      bool allSelected = (checkedListBox1.CheckedItems.Count == checkedListBox1.Items.Count);
      bool noSelected = (checkedListBox1.CheckedItems.Count == 0);
      bool check;
      // selectAllCheckBox has AutoCheck off, so its state comes only from the recount. A click
      // clears everything when all items are checked and checks everything otherwise.
      if (allSelected)
      {
        check = false;
      }
      else if (noSelected)
      {
        check = true;
      }
      else // Partial select
      {
        check = true;
      }

      // Suspende a exibição
      checkedListBox1.BeginUpdate();
      // This suppresses the per-item recount while every item is set. The null call below recounts
      // once from the final state.
      suspendChecked = true;

      for (int i = 0; i < checkedListBox1.Items.Count; i++)
      {
        checkedListBox1.SetItemChecked(i, check);
      }

      // Retoma a exibição
      suspendChecked = false;
      checkedListBox1.EndUpdate();

      // Atualiza o checkbox da lista de itens
      checkedListBox1_ItemCheck(null, null);
    }

    /// <summary>
    /// ItemCheck fires before the item's state changes, so CheckedItems still holds the old state
    /// and the count is corrected using NewValue.
    /// </summary>
    private void checkedListBox1_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      if (suspendChecked)
      {
        return;
      }

      int checkedCount = checkedListBox1.CheckedItems.Count;
      if (e != null)
      {
        if (checkedListBox1.CheckedIndices.Contains(e.Index)) // Does the iterator include the index currently being examined?
        {
          if (e.NewValue == CheckState.Unchecked) // If so, includes new value from ItemCheck.  Is new value actually unchecked?
          {
            checkedCount--;    //  If so, subtract from count to account for NEW state of CheckedItems.
          }
        }
        else // If iterator does NOT include the index currently being examined
        {
          if (e.NewValue == CheckState.Checked) // Then is the new value from ItemCheck "Checked"?
          {
            checkedCount++; //  If so, increment count to account for NEW state of CheckedItems.
          }
        }
      }

      // Atualiza o checkbox da lista de itens
      bool chk_allSelected = (checkedCount == checkedListBox1.Items.Count);
      bool chk_noSelected = (checkedCount == 0);

      selectAllCheckBox.CheckState = (chk_allSelected ? CheckState.Checked :
                                                (chk_noSelected ? CheckState.Unchecked :
                                                                  CheckState.Indeterminate));
    }

    private void closeButton_Click(object sender, EventArgs e)
    {
      this.Close();
      Application.Exit();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new Container();
      this.folderTextBox = new TextBox();
      this.openButton = new Button();
      this.checkedListBox1 = new CheckedListBox();
      this.convertButton = new Button();
      this.closeButton = new Button();
      this.resultLabel = new Label();
      this.convertBackgroundWorker = new BackgroundWorker();
      this.progressBar1 = new ProgressBar();
      this.cancelButton = new Button();
      this.folderBrowserDialog = new FolderBrowserDialog();
      this.selectAllCheckBox = new CheckBox();
      this.removeColsCheckBox = new CheckBox();
      this.toolTip1 = new ToolTip(this.components);
      this.SuspendLayout();
      // 
      // folderTextBox
      // 
      this.folderTextBox.AcceptsReturn = true;
      this.folderTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.folderTextBox.AutoCompleteMode = AutoCompleteMode.Suggest;
      this.folderTextBox.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
      this.folderTextBox.Location = new Point(12, 12);
      this.folderTextBox.Name = "folderTextBox";
      this.folderTextBox.ReadOnly = true;
      this.folderTextBox.Size = new Size(519, 20);
      this.folderTextBox.TabIndex = 0;
      this.folderTextBox.KeyPress += new KeyPressEventHandler(this.folderTextBox_KeyPress);
      // 
      // openButton
      // 
      this.openButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.openButton.Location = new Point(537, 10);
      this.openButton.Name = "openButton";
      this.openButton.Size = new Size(75, 23);
      this.openButton.TabIndex = 1;
      this.openButton.Text = "Abrir";
      this.openButton.UseVisualStyleBackColor = true;
      this.openButton.Click += new EventHandler(this.openButton_Click);
      // 
      // checkedListBox1
      // 
      this.checkedListBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.checkedListBox1.Enabled = false;
      this.checkedListBox1.FormattingEnabled = true;
      this.checkedListBox1.IntegralHeight = false;
      this.checkedListBox1.Location = new Point(12, 38);
      this.checkedListBox1.Name = "checkedListBox1";
      this.checkedListBox1.Size = new Size(600, 340);
      this.checkedListBox1.TabIndex = 2;
      this.checkedListBox1.ItemCheck += new ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
      // 
      // convertButton
      // 
      this.convertButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.convertButton.Enabled = false;
      this.convertButton.Location = new Point(12, 407);
      this.convertButton.Name = "convertButton";
      this.convertButton.Size = new Size(75, 23);
      this.convertButton.TabIndex = 3;
      this.convertButton.Text = "Converter";
      this.convertButton.UseVisualStyleBackColor = true;
      this.convertButton.Click += new EventHandler(this.convertButton_Click);
      // 
      // closeButton
      // 
      this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.closeButton.Location = new Point(537, 407);
      this.closeButton.Name = "closeButton";
      this.closeButton.Size = new Size(75, 23);
      this.closeButton.TabIndex = 3;
      this.closeButton.Text = "Fechar";
      this.closeButton.UseVisualStyleBackColor = true;
      this.closeButton.Click += new EventHandler(this.closeButton_Click);
      // 
      // resultLabel
      // 
      this.resultLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.resultLabel.Location = new Point(93, 412);
      this.resultLabel.Name = "resultLabel";
      this.resultLabel.Size = new Size(438, 13);
      this.resultLabel.TabIndex = 4;
      this.resultLabel.Text = "XXX arquivos foram convertidos com sucesso";
      this.resultLabel.Visible = false;
      // 
      // convertBackgroundWorker
      // 
      this.convertBackgroundWorker.WorkerReportsProgress = true;
      this.convertBackgroundWorker.WorkerSupportsCancellation = true;
      this.convertBackgroundWorker.DoWork += new DoWorkEventHandler(this.convertBackgroundWorker_DoWork);
      this.convertBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.convertBackgroundWorker_ProgressChanged);
      this.convertBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.convertBackgroundWorker_RunWorkerCompleted);
      // 
      // progressBar1
      // 
      this.progressBar1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.progressBar1.Location = new Point(93, 407);
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new Size(438, 23);
      this.progressBar1.TabIndex = 5;
      this.progressBar1.Visible = false;
      // 
      // cancelButton
      // 
      this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.cancelButton.Location = new Point(12, 407);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new Size(75, 23);
      this.cancelButton.TabIndex = 6;
      this.cancelButton.Text = "Cancelar";
      this.cancelButton.UseVisualStyleBackColor = true;
      this.cancelButton.Visible = false;
      this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
      // 
      // folderBrowserDialog
      // 
      this.folderBrowserDialog.ShowNewFolderButton = false;
      // 
      // selectAllCheckBox
      // 
      this.selectAllCheckBox.AutoCheck = false;
      this.selectAllCheckBox.AutoSize = true;
      this.selectAllCheckBox.Enabled = false;
      this.selectAllCheckBox.Location = new Point(12, 384);
      this.selectAllCheckBox.Name = "selectAllCheckBox";
      this.selectAllCheckBox.Size = new Size(172, 17);
      this.selectAllCheckBox.TabIndex = 7;
      this.selectAllCheckBox.Text = "Selecionar/Deselecionar todos";
      this.selectAllCheckBox.UseVisualStyleBackColor = true;
      this.selectAllCheckBox.Click += new EventHandler(this.selectAllCheckBox_Click);
      // 
      // removeColsCheckBox
      // 
      this.removeColsCheckBox.AutoSize = true;
      this.removeColsCheckBox.Checked = true;
      this.removeColsCheckBox.CheckState = CheckState.Checked;
      this.removeColsCheckBox.Enabled = false;
      this.removeColsCheckBox.Location = new Point(190, 384);
      this.removeColsCheckBox.Name = "removeColsCheckBox";
      this.removeColsCheckBox.Size = new Size(198, 17);
      this.removeColsCheckBox.TabIndex = 8;
      this.removeColsCheckBox.Text = "Remover colunas vazias (mais lento)";
      this.removeColsCheckBox.UseVisualStyleBackColor = true;
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(624, 442);
      this.Controls.Add(this.removeColsCheckBox);
      this.Controls.Add(this.selectAllCheckBox);
      this.Controls.Add(this.resultLabel);
      this.Controls.Add(this.closeButton);
      this.Controls.Add(this.convertButton);
      this.Controls.Add(this.checkedListBox1);
      this.Controls.Add(this.openButton);
      this.Controls.Add(this.folderTextBox);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.progressBar1);
      this.MinimumSize = new Size(500, 400);
      this.Name = "MainForm";
      this.Text = "Conversor de Arquivo PAS para CSV";
      this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
