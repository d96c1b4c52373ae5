/*
 * Drives the seedling sensor configuration screen by choosing a position sensor type and then
 * making sure the controlling-device record points at the simulated digital position sensor.
 * OnRunStarting stores the device session first, and InitializeSensorPosicao reads it later.
 * InitializeSensorPosicao first loads or initializes the application-device record, then calls the
 * sensor type selector with that record or with the session identity, and only then loads or
 * creates the controlling device. The repository and bus failures met along the way are shown in
 * an error dialog rather than thrown.
 */
using System.Diagnostics;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.InicializacaoDados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda;

public class ModeloApresentacaoSilviculturaSensorDeMuda : ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda
{
    #region Fields
    /// <summary>
    /// Injected selector that InitializeSensorPosicao calls once per initialization, with either
    /// the application-device record or the session's device identity.
    /// </summary>
    readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;

    /// <summary>
    /// Assigned only in OnRunStarting, so InitializeSensorPosicao depends on a run having started
    /// before it takes the branch that dereferences this field.
    /// </summary>
    SessaoDoDispositivo sessaoDoDispositivo;
    DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando;
    /// <summary>
    /// Fallback sensor type handed to the selector, starting as Digital; nothing in this class
    /// reassigns it.
    /// </summary>
    TipoSensorPosicao tipoSensor = TipoSensorPosicao.Digital;
    #endregion Fields

    #region Constructors
    public ModeloApresentacaoSilviculturaSensorDeMuda(
        Bus bus,
        Presentation.View.MessageDialog messageDialog,
        System.Threading.SynchronizationContext synchronizationContext,
        Presentation.View.NavigationController navigationController,
        Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao.MonitorDispositivos monitorDispositivos,
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda,
        SelecaoTipoSensorPosicao selecaoTipoSensorPosicao)
        : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
    }
    #endregion Constructors

    #region Propriedades
    /// <summary>
    /// Read-only view of tipoSensor, passed to the selector when no usable antenna type is stored.
    /// </summary>
    public TipoSensorPosicao TipoSensorPosicao { get => tipoSensor; }

    public DispositivoControlando<ParametroTipoAplicacaoSilvicultura> DispositivoControlando
    {
        get => dispositivoControlando;
        set
        {
            // Skips the change notification when the same instance is assigned again, so bound
            // views are not refreshed for nothing.
            if (dispositivoControlando == value) return;
            dispositivoControlando = value;
            OnPropertyChanged(nameof(DispositivoControlando));
        }
    }
    #endregion Propriedades

    #region Metodos
    /// <summary>
    /// Order matters: the application-device lookup feeds the selector call, and the
    /// controlling-device step runs only after selection completes. Declared async void, so callers
    /// cannot await its completion.
    /// </summary>
    public async void InitializeSensorPosicao()
    {
        var disp = await TaskObterDispositivoAplicativo().WithSync();
        // A missing record or an antenna type equal to Nenhum uses the session identity. A null
        // TipoAntena is not equal to Nenhum, so it goes to the else branch, where the ternary
        // below falls back to tipoSensor, for example Digital.
        if(disp is null || disp.Parametros.TipoAntena == TipoSensorPosicao.Nenhum)
            await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(
            sessaoDoDispositivo.Identidade.IdentidadeDispositivo,            
            TipoSensorPosicao,
            permitirSeleciona: true,
            automaticoEmCasoDeUnicoSelecionavel: true)
            .WithSync();
        else
            await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(            
            disp,
            disp.Parametros.TipoAntena != null && disp.Parametros.TipoAntena.Value != TipoSensorPosicao.Nenhum ? disp.Parametros.TipoAntena.Value : tipoSensor,
            permitirSeleciona: true,
            automaticoEmCasoDeUnicoSelecionavel: true)
            .WithSync();

        // Runs after the sensor type choice so the controlling device is loaded or created once
        // the type is settled.
        await TaskDispositivoControlando().WithSync();
    }

    protected override async Task OnRunStarting(SessaoDoDispositivo input)
    {
        // Stored before the base run logic so the session is available to later calls such as
        // InitializeSensorPosicao.
        sessaoDoDispositivo = input;
        await base.OnRunStarting(input).WithSync();
    }

    async Task TaskDispositivoControlando()
    {
        // First tries to load an existing controlling-device record for this controller's device
        // and identity.
        var obterDispositivoControlando = await RepositorioDispositivoControlandoSilvicultura.Obter(
            Bus,
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade).WithSync();
        if (obterDispositivoControlando.TryGetValue(out var dispositivoControlando, out var error))
        {
            DispositivoControlando = dispositivoControlando;
            // A loaded record is rewritten only when its first section's first theoretical
            // component is not the simulated digital sensor. This requires at least one section in
            // Secoes.
            if(DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente != 
                IdetidadeComponente(SensorDigitalDePosicaoSimulado.SensorDigitalDePosicaoAtividadeDesligada))
                await TaskAlterarDispositivoControlando().WithSync();
        }
        else
        {
            // When loading fails, creates or fetches a record of controller type SensorDeMuda,
            // passing the device identity twice and a length of one metre.
            var inicializarDispositivoControlando = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(
            Bus,
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
            IdentidadeTipoControladorSilvicultura.SensorDeMuda,
            new Metre(1)).WithSync();
            if(inicializarDispositivoControlando.TryGetValue(out dispositivoControlando, out error))
            {
                DispositivoControlando = dispositivoControlando;
                // A freshly obtained record always goes through the alteration, unlike a loaded
                // one, which is altered only on mismatch.
                await TaskAlterarDispositivoControlando().WithSync();
            }
            else
            {
                // Failure is both written to debug output and shown to the user;
                // DispositivoControlando stays unchanged.
                Debug.WriteLine("Erro ao Obter ou inicializar {0}", error);
                await MessageDialog.ShowAsync(error.ToString(), "Erro ao Obter ou inicializar", Presentation.View.EventLevel.Error).WithSync();
            }
        }
    }

    async Task TaskAlterarDispositivoControlando()
    {
        const SensorDigitalDePosicaoSimulado identidade = SensorDigitalDePosicaoSimulado.SensorDigitalDePosicaoAtividadeDesligada;
        // First configures the simulated digital position sensor on the bus, with a new empty
        // status, before the record is touched.
        var avisoSimulador = await Bus.Send(
            new AlterarSensorDigitalDePosicaoManual(
                ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                true,
                identidade,
                new Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados.StatusSensorDigitalDePosicao()))
            .NoSync();
        // Any warning other than Nenhum stops here, so the record is neither modified in memory
        // nor persisted.
        if (avisoSimulador != AvisosComponenteSimulado.Nenhum)
        {
            await MessageDialog.ShowAsync(avisoSimulador.ToString(), "Erro ao Alterar Componente Simulado", Presentation.View.EventLevel.Error).WithSync();
            return;
        }
        // Mutates the in-memory record first, then persists that same instance through Alterar
        // below.
        this.DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente = IdetidadeComponente(identidade);
        var result = await RepositorioDispositivoControlandoSilvicultura.Alterar(
            Bus, 
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
            DispositivoControlando).WithSync();
        // A non-default result from Alterar is treated as an error and displayed; the in-memory
        // change made above is kept.
        if (result != default)
            await MessageDialog.ShowAsync(result.ToString(), "Erro ao Alterar Dispositivo Controlando", Presentation.View.EventLevel.Error).WithSync();
    }
    /// <summary>
    /// Returns the application-device record, or null when ObterOuInicializar fails; the error is
    /// discarded. It uses the session held by the application model, not the local
    /// sessaoDoDispositivo field.
    /// </summary>
    async Task<DispositivoAplicativo<ParametrosAplicativoSilvicultura>?> TaskObterDispositivoAplicativo()
    {
        var consultaDispAplicativo = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(
            Bus,
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.SessaoDoDispositivo.Identidade.IdentidadeDispositivo)
        .NoSync();
        if(consultaDispAplicativo.TryGetValue(out var dispositivoAplicativo, out var _))
        {
            return dispositivoAplicativo;
        }

        return null;
    }
    #endregion Metodos
}
