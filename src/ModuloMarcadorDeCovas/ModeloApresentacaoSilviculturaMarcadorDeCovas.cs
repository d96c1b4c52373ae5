/*
 * Drives the pit-marker screen for silviculture. It keeps the device session when a run starts and
 * lets the view pick the position-sensor type. It also makes sure the controlling device record
 * points its first section at the simulated position marker. InitializeSensorPosicao reads or
 * creates the application device and hands its antenna type to the sensor selection; then it loads
 * or creates the controlling device and, when needed, switches the simulated marker on over the
 * bus and saves the record. Failures are shown through MessageDialog, and two commands either push
 * the configuration screen or pop this one.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.InicializacaoDados;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas;

public class ModeloApresentacaoSilviculturaMarcadorDeCovas
    : ModeloApresentacaoConfiguracaoSilviculturaMarcadorDeCovas
{
    private readonly NavigationController navigationController;

    /// <summary>
    /// Created once in the constructor from the factory, so every press of ComandoConfigurar pushes
    /// this same presenter instance.
    /// </summary>
    private readonly PresenterBase<ModeloApresentacaoConfiguracaoMarcadorDeCovas, Void, Void> modeloApresentacaoConfiguracaoMarcadorDeCovas;

    private readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;

    /// <summary>
    /// Set by OnRunStarting; the manual branch of InitializeSensorPosicao reads its identity, so
    /// that method must only run after a run has started.
    /// </summary>
    private SessaoDoDispositivo sessaoDoDispositivo;

    // default como Aplicativo

    private TipoSensorPosicao tipoSensor = TipoSensorPosicao.Aplicativo;

    /// <summary>
    /// The debugger attribute hides this backing field from variable windows; write through
    /// DispositivoControlando so bindings receive change notices.
    /// </summary>
    [field: System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando;

    public ModeloApresentacaoSilviculturaMarcadorDeCovas
        (
            Solribex.Framework.Aplicacao.Messaging.Bus bus
            , MessageDialog messageDialog
            , System.Threading.SynchronizationContext
            synchronizationContext
            , NavigationController navigationController
            , MonitorDispositivos monitorDispositivos
            , ModeloAplicacaoControladorSilviculturaMarcadorDeCovas
            modeloAplicacaoControladorSilviculturaMarcadorDeCovas
            ,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoMarcadorDeCovas, Void,
                Void>>
            modeloApresentacaoConfiguracaoMarcadorDeCovas
            , SelecaoTipoSensorPosicao selecaoTipoSensorPosicao
        ) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos,
            modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
        this.navigationController = navigationController;
        this.modeloApresentacaoConfiguracaoMarcadorDeCovas = modeloApresentacaoConfiguracaoMarcadorDeCovas.Create();
        this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
        // Each command wraps a private task: configuring pushes the configuration presenter, going
        // back pops this presenter.
        ComandoConfigurar = new SynchronizedCommand(TaskConfigurar);
        ComandoVoltar = new SynchronizedCommand(TaskVoltar);
    }

    /// <summary>
    /// tipoSensor is only set at its declaration in this class, so this reports Aplicativo, which
    /// is also the fallback passed to the sensor selection.
    /// </summary>
    public TipoSensorPosicao TipoSensorPosicao => tipoSensor;

    public ICommand ComandoConfigurar { get; }
    public ICommand ComandoVoltar { get; }

    public DispositivoControlando<ParametroTipoAplicacaoSilvicultura> DispositivoControlando
    {
        get => dispositivoControlando;
        set
        {
            // Reference comparison: assigning the same instance raises no PropertyChanged, while a
            // different instance or null does.
            if (dispositivoControlando == value)
                return;
            dispositivoControlando = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Declared async void, so callers cannot await it and exceptions after the first await do not
    /// reach them. Examples: no device or TipoAntena Manual selects by the session's device
    /// identity with TipoSensorPosicao; TipoAntena null takes the else branch, since null is not
    /// Manual, and passes tipoSensor; any other antenna value is passed through. The controlling
    /// device is set up only after the sensor choice finishes.
    /// </summary>
    public async void InitializeSensorPosicao()
    {
        DispositivoAplicativo<ParametrosAplicativoSilvicultura>? disp = await TaskObterDispositivoAplicativo();
        if (disp == null || disp.Parametros.TipoAntena == TipoSensorPosicao.Manual)
            await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo,
                TipoSensorPosicao, true, true);
        else
            await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp,
                disp.Parametros.TipoAntena != null && disp.Parametros.TipoAntena.Value != TipoSensorPosicao.Manual
                    ? disp.Parametros.TipoAntena.Value
                    : tipoSensor, true, true);
        await TaskDispositivoControlando();
    }

    protected override async Task OnRunStarting(SessaoDoDispositivo input)
    {
        // Stored before the base call, so the session is already available to the manual branch of
        // InitializeSensorPosicao.
        sessaoDoDispositivo = input;
        await base.OnRunStarting(input);
    }

    /// <summary>
    /// Tries a plain read first; only if that fails does it call ObterOuInicializar, which creates
    /// the record for the Marcador controller type with a length of 1 metre. A record that was just
    /// read is changed only when its first section's first theoretical component is not already the
    /// simulated marker; a record from ObterOuInicializar is always changed.
    /// </summary>
    private async Task TaskDispositivoControlando()
    {
        Solribex.Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>?, Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.AvisosDispositivoControlando>
            retorno =
                await RepositorioDispositivoControlandoSilvicultura.Obter(Bus,
                    ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo
                    , ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade);
        if (retorno.TryGetValue(out DispositivoControlando<ParametroTipoAplicacaoSilvicultura>? dispositivoControlando,
                out var error))
        {
            DispositivoControlando = dispositivoControlando;
            // Assumes Secoes has at least one entry; indexing an empty list throws.
            if (DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente !=
                FabricaIdentidadeComponente.IdetidadeComponente(FabricaIdentidadeComponente.MarcadorDePosicaoSimulado.SimuladorMarcadorDePosicao))
                await TaskAlterarDispositivoControlando();
        }
        else
        {
            retorno = await
                RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(Bus,
                    ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo
                    , ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo
                    , IdentidadeTipoControladorSilvicultura.Marcador,
                    new Solribex.Mathematics.Model.Dimensions.Length.Metre(1.0D));
            if (retorno.TryGetValue(out dispositivoControlando, out error))
            {
                DispositivoControlando = dispositivoControlando;
                await TaskAlterarDispositivoControlando();
            }
            else
            {
                // When both lookups fail, DispositivoControlando keeps its previous value and the
                // error is logged and shown to the user.
                System.Diagnostics.Debug.WriteLine("Erro ao Obter ou inicializar {0}", error);
                await MessageDialog.ShowAsync(error.ToString(), "Erro ao Obter ou inicializar", EventLevel.Error).WithSync();
            }
        }
    }

    /// <summary>
    /// Order matters: the simulated marker is enabled over the bus first, and only on Sucesso is
    /// the in-memory section updated and saved, so a failed send leaves DispositivoControlando as
    /// it was.
    /// </summary>
    private async Task TaskAlterarDispositivoControlando()
    {
        FabricaIdentidadeComponente.MarcadorDePosicaoSimulado identidade =
            FabricaIdentidadeComponente.MarcadorDePosicaoSimulado.SimuladorMarcadorDePosicao;
        var avisoSimulador = await Bus.Send(new AlterarMarcadorDePosicaoManual(
            ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo, true, identidade,
            new StatusMarcadorDePosicao())).NoSync();
        if (avisoSimulador != AvisosComponenteSimulado.Sucesso)
        {
            await MessageDialog.ShowAsync(avisoSimulador.ToString(), "Erro ao Alterar Componente Simulado", EventLevel.Error).WithSync();
            return;
        }

        // This mutates the object already held by the property, so no PropertyChanged is raised
        // for the identity change.
        DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente = FabricaIdentidadeComponente.IdetidadeComponente(identidade);
        var avisosDispositivoControlando = await RepositorioDispositivoControlandoSilvicultura.Alterar(Bus,
            ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo,
            DispositivoControlando);
        // Any non-default warning from the save is shown, but the in-memory change to the section
        // stays either way.
        if (avisosDispositivoControlando != default)
            await MessageDialog.ShowAsync(avisosDispositivoControlando.ToString(), "Erro ao Alterar Dispositivo Controlando", EventLevel.Error).WithSync();
    }

    /// <summary>
    /// Uses the application model's session rather than the sessaoDoDispositivo field, and passes
    /// the same device identity as both arguments. The error is discarded and null returned, which
    /// InitializeSensorPosicao treats the same as a manual antenna.
    /// </summary>
    private async Task<DispositivoAplicativo<ParametrosAplicativoSilvicultura>?> TaskObterDispositivoAplicativo()
    {
        Solribex.Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>?, Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo.AvisosDispositivoAplicativo>
            consultaDispAplicativo =
                await
                RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(Bus,
                    ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.SessaoDoDispositivo.Identidade
                        .IdentidadeDispositivo
                    , ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.SessaoDoDispositivo.Identidade
                        .IdentidadeDispositivo).NoSync();

        if (consultaDispAplicativo.TryGetValue(out DispositivoAplicativo<ParametrosAplicativoSilvicultura>? dispositivoAplicativo,
                out var _))
        {
            return dispositivoAplicativo;
        }

        return null;
    }

    private async Task TaskConfigurar()
    {
        // Pushes the single configuration presenter built in the constructor.
        await navigationController.PushAsync(modeloApresentacaoConfiguracaoMarcadorDeCovas);
    }

    private async Task TaskVoltar()
    {
        // Pops this presenter off the navigation stack, returning to the previous screen.
        await navigationController.PopAsync(this);
    }
}
