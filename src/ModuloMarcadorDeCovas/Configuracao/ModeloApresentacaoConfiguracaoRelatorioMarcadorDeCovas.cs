/*
 * Builds the report view: it turns the controller's three time indicators into worked, stopped and
 * transit percentages and fills a display list of alarm occurrences. Starting the run calls
 * CarregarRelatorio, which loads the indicators and then CarregarTodosAlarmes. The alarm catalogue
 * is fetched once over the bus into ListaAlarmes and reused. Occurrences from the first working
 * device of MonitorDispositivos are matched against that catalogue by identity.
 * MonitorDispositivos must be set through SetMonitorDispositivos before alarms are loaded, because
 * both loaders read it without a null check.
 */
using System.Collections.ObjectModel;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Void = Solribex.Void;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;

/// <summary>
/// Classe que manpula a página de relatório
/// </summary>
public partial class ModeloApresentacaoConfiguracaoRelatorioMarcadorDeCovas : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Biblioteca bus
    /// </summary>
    private readonly Bus bus;

    /// <summary>
    /// Biblioteca messageDialog
    /// </summary>
    private readonly MessageDialog messageDialog;

    /// <summary>
    /// Tempo de pare do equipamento
    /// </summary>
    private float tempoParado;

    /// <summary>
    /// Tempo de trabalho do equipamento
    /// </summary>
    private float tempoTrabalhando;

    /// <summary>
    /// Tempo de translado do quipamento
    /// </summary>
    private float tempoTranslado;

    /// <summary>
    /// Construtor da classe
    /// </summary>
    /// <param name="bus">Bus</param>
    /// <param name="messageDialog">Tela de mensagem</param>
    /// <param name="modeloAplicacaoControladorSilviculturaMarcadorDeCovas">Controlador silvicultura</param>
    public ModeloApresentacaoConfiguracaoRelatorioMarcadorDeCovas(Bus bus,
                                                                  MessageDialog messageDialog,
                                                                  ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;

        // Starts empty so CarregarTodosAlarmes sees Count == 0 and fetches the catalogue on its
        // first call; the empty collection expression goes through the private setter and raises
        // PropertyChanged once.
        ListaAlarmes = new List<Alarme>();
        ListaBibliotecaAlarmes = [];
    }

    private MonitorDispositivos monitorDispositivos;

    /// <summary>
    /// Monitor de dispositivos
    /// </summary>
    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        set
        {
            // Equals(object, object) skips the notification when the same monitor is assigned
            // again, so bindings refresh only on a real change.
            if (Equals(monitorDispositivos, value)) return;
            monitorDispositivos = value;
            OnPropertyChanged(nameof(MonitorDispositivos));
        }
    }

    private ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControlador;

    /// <summary>
    /// Modelo de aplicação do controlador silvicultura de marcador de covas
    /// </summary>
    public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas
    {
        get => modeloAplicacaoControlador;
        set
        {
            if (Equals(modeloAplicacaoControlador, value)) return;
            modeloAplicacaoControlador = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas));
        }
    }

    /// <summary>
    /// Accumulates deltas of the three stored times in Indicadores_PropertyChanged; as long as it
    /// changes only there, it equals tempoParado + tempoTrabalhando + tempoTranslado.
    /// </summary>
    private float totalPecorrido;

    /// <summary>
    /// Quantidade total pecorrida
    /// </summary>
    public float TotalPecorrido
    {
        get => totalPecorrido;
        set
        {
            if (totalPecorrido == value) return;
            totalPecorrido = value;
            OnPropertyChanged(nameof(TotalPecorrido));
        }
    }

    private Percent percentualTrabalhado;

    /// <summary>
    /// Pocentagem trabalhado
    /// </summary>
    public Percent PocentagemTrabalhado
    {
        get => percentualTrabalhado;
        set
        {
            if (percentualTrabalhado == value) return;
            percentualTrabalhado = value;
            OnPropertyChanged(nameof(PocentagemTrabalhado));
        }
    }

    private Percent percentualParado;

    /// <summary>
    /// Pocentagem parado
    /// </summary>
    public Percent PocentagemParado
    {
        get => percentualParado;
        set
        {
            if (percentualParado == value) return;
            percentualParado = value;
            OnPropertyChanged(nameof(PocentagemParado));
        }
    }

    private Percent percentualTranslado;

    /// <summary>
    /// Pocentagem translado
    /// </summary>
    public Percent PocentagemTranslado
    {
        get => percentualTranslado;
        set
        {
            if (percentualTranslado == value) return;
            percentualTranslado = value;
            OnPropertyChanged(nameof(PocentagemTranslado));
        }
    }

    /// <summary>
    /// Lista de alarmes gerais
    /// </summary>
    public IList<Alarme> ListaAlarmes
    {
        get;
    }

    private ObservableCollection<BibliotecaAlarme> listaBibliotecaAlarmes;

    /// <summary>
    /// Lista de alarmes da biblioteca
    /// </summary>
    public ObservableCollection<BibliotecaAlarme> ListaBibliotecaAlarmes
    {
        get => listaBibliotecaAlarmes;
        private set
        {
            if (Equals(listaBibliotecaAlarmes, value)) return;
            listaBibliotecaAlarmes = value;
            OnPropertyChanged(nameof(ListaBibliotecaAlarmes));
        }
    }

    /// <summary>
    /// Executa ao iniciar o acesso
    /// </summary>
    public void RunOnRunStarting()
    {
        // Lets outside callers run the protected start hook; the returned task is discarded, and
        // the report loading it starts continues on its own.
        OnRunStarting(Void.Value);
    }

    /// <summary>
    /// Executa ao fechar o acesso
    /// </summary>
    public void RunOnRunFinishing()
    {
        OnRunFinishing();
    }

    /// <summary>
    /// Seta o monitor de dispositivo
    /// </summary>
    /// <param name="monitor">Monitor de dispositivos</param>
    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        MonitorDispositivos = monitor;
    }

    /// <summary>
    /// Carrega lista de alarmes
    /// </summary>
    public async Task CarregarTodosAlarmes()
    {
        // The catalogue is requested only while the cached list is empty, so later calls only
        // rebuild ListaBibliotecaAlarmes; a fetch that returns no items leaves it empty and the
        // next call asks again.
        if (ListaAlarmes != null &&
            ListaAlarmes.Count == 0)
        {
            var comandoObterTodosAlarmes =
                new ObterTodosAlarmesTipoAplicacao(
                                                   ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo,
                                                   FabricaIdentidadeTipoAplicacao.Veiculo, 0, int.MaxValue);

            // WithSync is awaited so the reply is handled before the list is touched.
            var retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes).WithSync();
            // On failure the errors are shown in a dialog and the method returns before clearing
            // ListaBibliotecaAlarmes, so the previous display list stays as it was.
            if (!retornoObterTodosAlarmes.TryGetValue(out var alarmes, out var erros))
            {
                await messageDialog.ShowAsync(erros.ToString(), "Erro ao Obter Alarmes", EventLevel.Error).WithSync();
                return;
            }

            ListaAlarmes.AddRange(alarmes.Itens);
        }

        // Rebuilds from scratch on every call so occurrences are not added twice; full occurrences
        // are added before the summarized ones.
        ListaBibliotecaAlarmes.Clear();
        CarregarApontamentoAlarme();
        CarregarApontamentoAlarmeResumido();
        // Keeps only the first 15 entries, which are taken from the full collection first; a new
        // instance is assigned, so the private setter's Equals check passes and PropertyChanged is
        // raised.
        ListaBibliotecaAlarmes = [.. ListaBibliotecaAlarmes.Take(15)];
    }

    /// <summary>
    /// Executa ao finalizar o acesso
    /// </summary>
    /// <returns>Task de finalização</returns>
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Executa ao iniciar o acesso
    /// </summary>
    /// <param name="input">Input</param>
    /// <returns>Task de inicialização</returns>
    protected override Task OnRunStarting(Void input)
    {
        // CarregarRelatorio is async void and not awaited, so this task completes before the
        // alarms finish loading.
        CarregarRelatorio();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Carrega dados do relatório
    /// </summary>
    private async void CarregarRelatorio()
    {
        // Without an identity there is no device to query, so neither indicators nor alarms are
        // loaded.
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade == null) return;

        // Indicators are loaded first; alarm loading then awaits the bus call and a possible error
        // dialog.
        CarregarRelatorioIndicadores();
        await CarregarTodosAlarmes().WithSync();
    }

    /// <summary>
    /// Carrega os dados dos alarmes do controlador
    /// </summary>
    private void CarregarApontamentoAlarmeResumido()
    {
        // Nothing is added when no device is working; only the first device in the list is ever
        // read.
        if(MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0)
        {
            return;
        }

        var dispositivo = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0];
        // Reads the summarized collection; CarregarApontamentoAlarme does the same with the full
        // collection.
        var apontamentosAlarme = dispositivo.ColecaoApontamentoAlarmeResumido.Alarmes;

        if (apontamentosAlarme.Count == 0)
        {
            return;
        }

        for (int i = 0; i < apontamentosAlarme.Count; i++)
        {
            var apontamentoAlarme = apontamentosAlarme[i];
            // An occurrence whose alarm is not in the cached catalogue is skipped, so an empty
            // ListaAlarmes yields no entries.
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);

            if (alarme != null)
            {
                // Pairs the catalogue's identity and translated names with the occurrence's
                // timestamp; an occurrence present in both collections is added once per
                // collection.
                ListaBibliotecaAlarmes.Add(new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora));
            }
        }
    }

    /// <summary>
    /// Carrega os dados dos alarmes do controlador
    /// </summary>
    private void CarregarApontamentoAlarme()
    {
        // Same guard as the summarized loader; it reads MonitorDispositivos directly, so the
        // monitor must already be set.
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0)
        {
            return;
        }

        var dispositivo = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0];
        // Reads the full occurrence collection of the first working device.
        var apontamentosAlarme = dispositivo.ColecaoApontamentoAlarme.Alarmes;

        if (apontamentosAlarme.Count == 0)
        {
            return;
        }

        for (int i = 0; i < apontamentosAlarme.Count; i++)
        {
            var apontamentoAlarme = apontamentosAlarme[i];
            // Linear lookup by alarm identity in the cached catalogue for each occurrence.
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);

            if (alarme != null)
            {
                ListaBibliotecaAlarmes.Add(new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora));
            }
        }
    }

    /// <summary>
    /// Troca de indicadores - PropertyChanged
    /// </summary>
    /// <param name="sender">Objeto que enviou</param>
    /// <param name="e">Argumentos da ação</param>
    private void Indicadores_PropertyChanged(object sender,
                                             System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Reacts only to a change of the Indicadores property and only while it is non-null.
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores == null ||
            e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores)) return;

        // Set when any time changed, so the percentages are recomputed once per notification
        // rather than once per time.
        var atualizarRelatorio = false;

        //Tempo de parado
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoImprodutivo.HasValue &&
            !ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoImprodutivo.Value.ApproximatelyEquals(tempoParado))
        {
            atualizarRelatorio = true;
            // Adds the difference rather than the new value so the total stays equal to the sum;
            // for example, stopped time going from 10 to 15 adds 5.
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoImprodutivo.Value - tempoParado;
            tempoParado = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoImprodutivo.Value;
        }

        //Tempo trabalhando
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoProdutivo.HasValue &&
            !ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoProdutivo.Value.ApproximatelyEquals(tempoTrabalhando))
        {
            atualizarRelatorio = true;
            // A null TempoProdutivo leaves both tempoTrabalhando and the total unchanged.
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoProdutivo.Value - tempoTrabalhando;
            tempoTrabalhando = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoProdutivo.Value;
        }

        //Tempo de translado
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoEmTranslado.HasValue &&
            !ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoEmTranslado.Value.ApproximatelyEquals(tempoTranslado))
        {
            atualizarRelatorio = true;
            // A value within ApproximatelyEquals of the stored one counts as unchanged and neither
            // moves the total nor triggers a recalculation.
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoEmTranslado.Value - tempoTranslado;
            tempoTranslado = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoEmTranslado.Value;
        }

        if (atualizarRelatorio)
        {
            // Guards against division by zero; with a total of 0 or less, the previous percentages
            // are kept.
            if (TotalPecorrido > 0)
            {
                // Worked example: stopped 10, working 30, transit 10 gives a total of 50, so
                // working is 60, stopped 20 and transit 20; each value is rounded to two decimals
                // and capped at 100.
                var pocentagemTrabalhado = (float)Math.Round(100 * tempoTrabalhando / TotalPecorrido, 2);
                PocentagemTrabalhado = new Percent(pocentagemTrabalhado > 100 ? 100 : pocentagemTrabalhado);

                var pocentagemParado = (float)Math.Round(100 * tempoParado / TotalPecorrido, 2);
                PocentagemParado = new Percent(pocentagemParado > 100 ? 100 : pocentagemParado);

                var pocentagemTranslado = (float)Math.Round(100 * tempoTranslado / TotalPecorrido, 2);
                PocentagemTranslado = new Percent(pocentagemTranslado > 100 ? 100 : pocentagemTranslado);
            }
        }
    }
}
