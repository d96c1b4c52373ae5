/*
 * Builds a report of recent alarm occurrences and of the share of working, stopped and transit
 * time. Starting a run calls CarregarRelatorio. If the model has an identity, it runs
 * CarregarRelatorioIndicadores and then CarregarTodosAlarmes. That method fetches the alarm
 * catalogue over the bus once and caches it in ListaAlarmes. It then rebuilds
 * ListaBibliotecaAlarmes from the full and summarized alarm notes of the first monitored device,
 * capped at 15 entries. Indicadores_PropertyChanged folds changes in three indicator times into a
 * running total and turns each time into a percentage of it. SetMonitorDispositivos must run
 * before alarms load, since the monitor is read without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Framework.Aplicacao.Messaging;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado.Configuracao;

public partial class ModeloApresentacaoConfiguracaoRelatorioSensorDeMudaSimulado : PresentationModelBase<Solribex.Void, Solribex.Void>
{
    #region Private Fields

    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Last indicator values already folded into TotalPecorrido. All start at 0, so the first value
    /// seen is added whole.
    /// </summary>
    private float tempoParado;
    private float tempoTrabalhando;
    private float tempoTranslado;
    private MonitorDispositivos monitorDispositivos;
    private ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda;
    /// <summary>
    /// Running sum of every delta added from the three indicator times.
    /// </summary>
    private float totalPercorrido;
    private Percent pocentagemTrabalhado;
    private Percent pocentagemParado;
    private Percent pocentagemEmTranslado;
    private ObservableCollection<BibliotecaAlarme> listaBibliotecaAlarmes;

    #endregion Private Fields

    #region Public Constructors

    public ModeloApresentacaoConfiguracaoRelatorioSensorDeMudaSimulado(
        Bus bus,
        MessageDialog messageDialog,
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        // Created empty once and never replaced. Its emptiness decides whether
        // CarregarTodosAlarmes calls the bus.
        ListaAlarmes = new List<Alarme>();
        ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>();
    }

    #endregion Public Constructors

    #region Public Properties

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        set
        {
            if (Equals(monitorDispositivos, value)) return;
            monitorDispositivos = value;
            OnPropertyChanged();
        }
    }

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda
    {
        get => modeloAplicacaoControladorSilviculturaSensorDeMuda;
        set
        {
            if (Equals(modeloAplicacaoControladorSilviculturaSensorDeMuda, value)) return;
            modeloAplicacaoControladorSilviculturaSensorDeMuda = value;
            OnPropertyChanged();
        }
    }

    public float TotalPecorrido
    {
        get => totalPercorrido;
        set
        {
            if (totalPercorrido == value) return;
            totalPercorrido = value;
            OnPropertyChanged();
        }
    }

    public Percent PocentagemTrabalhado
    {
        get => pocentagemTrabalhado;
        set
        {
            if (pocentagemTrabalhado == value) return;
            pocentagemTrabalhado = value;
            OnPropertyChanged();
        }
    }

    public Percent PocentagemParado
    {
        get => pocentagemParado;
        set
        {
            if (pocentagemParado == value) return;
            pocentagemParado = value;
            OnPropertyChanged();
        }
    }

    public Percent PocentagemTranslado
    {
        get => pocentagemEmTranslado;
        set
        {
            if (pocentagemEmTranslado == value) return;
            pocentagemEmTranslado = value;
            OnPropertyChanged();
        }
    }

    public IList<Alarme> ListaAlarmes { get; }

    public ObservableCollection<BibliotecaAlarme> ListaBibliotecaAlarmes
    {
        get => listaBibliotecaAlarmes;
        private set
        {
            if (Equals(listaBibliotecaAlarmes, value)) return;
            listaBibliotecaAlarmes = value;
            OnPropertyChanged();
        }
    }
    #endregion Public Properties

    #region Public Methods
    
    /// <summary>
    /// Exposes the protected run hooks. The returned Task is discarded.
    /// </summary>
    public void RunOnRunStarting() => OnRunStarting(Solribex.Void.Value);
    public void RunOnRunFinishing() => OnRunFinishing();
    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        MonitorDispositivos = monitor;
    }

    public async Task CarregarTodosAlarmes()
    {
        // The catalogue is fetched only while the cached list is empty. If a fetch succeeds with
        // zero items, the next call fetches again.
        if (ListaAlarmes != null && ListaAlarmes.Count == 0)
        {
            // The command carries the device identity from the application model, the vehicle
            // application type, 0 and int.MaxValue.
            var comandoObterTodosAlarmes = new ObterTodosAlarmesTipoAplicacao(
                ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.Veiculo,
                0, int.MaxValue);

            var retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes).WithSync();

            // On failure the errors are shown in a dialog and the method returns before clearing.
            // The previous ListaBibliotecaAlarmes stays on screen.
            if (!retornoObterTodosAlarmes.TryGetValue(out var alarmes, out var erros))
            {
                await messageDialog.ShowAsync(erros.ToString(), "Erro ao Obter Alarmes", EventLevel.Error).WithSync();
                return;
            }
            // Appends the fetched items to the cached list, which later lookups search by alarm
            // identity.
            ListaAlarmes.AddRange(alarmes.Itens);
        }

        // Cleared before refilling, so repeated calls do not duplicate entries.
        ListaBibliotecaAlarmes.Clear();
        
        // Full notes are added before summarized ones, so they come first when the list is cut to
        // 15.
        CarregarApontamentoAlarme();
        CarregarApontamentoAlarmeResumido();
        
         // Take keeps the first 15 entries in insertion order. For example, 10 full notes and 8
         // summarized ones keep all 10 full notes and the first 5 summarized ones. Assigning a new
         // collection makes the setter raise PropertyChanged.
         ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>(ListaBibliotecaAlarmes.Take(15));
    }

    #endregion Public Methods

    #region Protected Methods

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunStarting(Solribex.Void input)
    {
        // CarregarRelatorio is async void, so this returns before loading finishes. Any exception
        // it throws is not observed through the returned Task.
        CarregarRelatorio();
        return Task.CompletedTask;
    }

    #endregion Protected Methods

    #region Private Methods

    private async
        void CarregarRelatorio()
    {
        // Without an identity the alarm command cannot be built, so nothing is loaded.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade == null) return;
        // Indicators are loaded before the alarm list is awaited.
        CarregarRelatorioIndicadores();
        await CarregarTodosAlarmes().WithSync();
    }

    private void CarregarApontamentoAlarmeResumido()
    {
        // Only the device at index 0 is read. With no devices, nothing is added.
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.
                DispositivosTrabalhandoPorAplicacao.Count == 0)
        {
            return;
        }

        var apontamentoAlarmeResumidos = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.
            DispositivosTrabalhandoPorAplicacao[0]
            .ColecaoApontamentoAlarmeResumido.Alarmes;

        if (apontamentoAlarmeResumidos.Count == 0) return;

        for (int i = 0; i < apontamentoAlarmeResumidos.Count; i++)
        {
            ApontamentoAlarmeResumido apontamentoAlarme = apontamentoAlarmeResumidos[i];
            // Linear search of the catalogue for each note. Notes whose alarm identity is not in
            // the catalogue are skipped.
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme
                .Identidade.IdentidadeAlarme);
            if (alarme != null)
            {
                // Each entry combines the catalogue identity and translated names with the note's
                // own timestamp.
                ListaBibliotecaAlarmes.Add(new BibliotecaAlarme(
                    alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora));
            }
        }
    }

    private void CarregarApontamentoAlarme()
    {
        // Same pattern as the summarized notes: the first device's full alarm notes are matched
        // against the catalogue.
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.
                DispositivosTrabalhandoPorAplicacao.Count == 0)
        {
            return;
        }

        var apontamentoAlarmes = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.
                DispositivosTrabalhandoPorAplicacao[0]
            .ColecaoApontamentoAlarme.Alarmes;

        if (apontamentoAlarmes.Count == 0) return;

        for (int i = 0; i < apontamentoAlarmes.Count; i++)
        {
            ApontamentoAlarme apontamentoAlarme = apontamentoAlarmes[i];
             var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme
                .Identidade.IdentidadeAlarme);
            if (alarme != null)
            {
                ListaBibliotecaAlarmes.Add(new BibliotecaAlarme(
                    alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora));
            }
        }
    }

    private void Indicadores_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Reacts only when the "Indicadores" property is raised and the indicators are not null.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores == null ||
            e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores)) return;

        // Records whether any of the three times moved, so percentages are recomputed only after a
        // change.
        var somaPecorrida = false;

        // A time is folded in only when it has a value and ApproximatelyEquals with 1f reports it
        // differs from the stored value. Its delta is added to the total and the new value stored.
        // As long as nothing else sets TotalPecorrido, the total stays equal to the sum of the
        // three stored times.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.HasValue &&
            !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value
                .ApproximatelyEquals(tempoParado, 1f))
        {
            somaPecorrida = true;
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value -
                              tempoParado;
            tempoParado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value;
        }

        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.HasValue &&
            !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value
                .ApproximatelyEquals(tempoTrabalhando, 1f))
        {
            somaPecorrida = true;
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value -
                              tempoTrabalhando;
            tempoTrabalhando = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value;
        }

        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.HasValue &&
            !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value
                .ApproximatelyEquals(tempoTranslado, 1f))
        {
            somaPecorrida = true;
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value -
                              tempoTranslado;
            tempoTranslado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value;
        }

        // Stops when nothing changed or the total is not positive, which also avoids dividing by
        // zero below.
        if (!somaPecorrida || !(TotalPecorrido > 0)) return;

        // Each share is rounded to two decimals and capped at 100. For example, stopped 10,
        // working 30 and transit 10 give a total of 50, so the shares are 60, 20 and 20.
        float porcentagem = (float)Math.Round(100f * tempoTrabalhando / TotalPecorrido, 2);
        PocentagemTrabalhado = new Percent(porcentagem > 100f ? 100f : porcentagem);

        porcentagem = (float)Math.Round(100f * tempoParado / TotalPecorrido, 2);
        PocentagemParado = new Percent(porcentagem > 100f ? 100f : porcentagem);

        porcentagem = (float)Math.Round(100f * tempoTranslado / TotalPecorrido, 2);
        PocentagemTranslado = new Percent(porcentagem > 100f ? 100f : porcentagem);
    }

    #endregion Private Methods
}
