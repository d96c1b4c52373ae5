/*
 * Presentation model for the valve-block irrigation screen in silviculture. OnRunStarting keeps
 * the device session. InitializeSensorPosicao then loads or initializes the application device
 * record, has the position-sensor selector choose a sensor type, and loads or creates the
 * controlling-device record. That record is linked to a simulated seedling irrigator on every
 * section and a simulated transistor output on the device, then saved back over the bus. A failure
 * at any of these steps is shown in an error dialog and ends the step.
 */
namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas;

using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Framework.Aplicacao.Messaging;
using Mathematics.Model.Dimensions.Length;
using Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor.Dados;
using Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Embarcado.Componentes.Mensagens.ModuloSimulado;
using Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico;
using Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Infraestrutura.Dependency;
using Mensagens;
using Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Presentation.View;
using ModeloAplicacao.Silvicultura;

public class ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas : ModeloApresentacaoConfiguracaoSilviculturaIrrigacaoBlocoDeValvulas
{
    /// <summary>
    /// Injected selector, used only by InitializeSensorPosicao to choose the position sensor type.
    /// </summary>
    private readonly InicializacaoDados.SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;
    
    /// <summary>
    /// Set by OnRunStarting. InitializeSensorPosicao reads its identity when no application device
    /// is found, so a run must have started first or that access hits a null reference.
    /// </summary>
    private SessaoDoDispositivo sessaoDoDispositivo;
    
    private DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando;

    /// <exclude/>
    public ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, Mensagens.DispositivosTrabalhandoPorAplicacao.MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas, InicializacaoDados.SelecaoTipoSensorPosicao selecaoTipoSensorPosicao) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
    {
        this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
    }

    public DispositivoControlando<ParametroTipoAplicacaoSilvicultura> DispositivoControlando
    {
        get => dispositivoControlando;
        set
        {
            // Assigning the value already held raises no change notification.
            if (dispositivoControlando == value) return;
            dispositivoControlando = value;
            OnPropertyChanged(nameof(DispositivoControlando));
        }
    }

    /// <summary>
    /// Nothing here assigns this field after initialization, so TipoSensorPosicao returns
    /// IrrigaMuda.
    /// </summary>
    private TipoSensorPosicao tipoSensor = TipoSensorPosicao.IrrigaMuda;
    public TipoSensorPosicao TipoSensorPosicao
    {
        get => tipoSensor;
    }

    /// <summary>
    /// Being async void, the caller cannot await this or catch its exceptions. The sensor type is
    /// selected before the controlling-device record is loaded and wired.
    /// </summary>
    public async void InitializeSensorPosicao()
    {
        DispositivoAplicativo<ParametrosAplicativoSilvicultura>? disp =
            await TaskObterDispositivoAplicativo().WithSync();
        
        // With no application device record, or with antenna type Nenhum, the selection goes by
        // device identity with the default IrrigaMuda. Otherwise it gets the record itself.
        if (disp == null || disp.Parametros.TipoAntena == TipoSensorPosicao.Nenhum)
            await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(
                        sessaoDoDispositivo.Identidade.IdentidadeDispositivo, 
                        TipoSensorPosicao,
                        true,
                        true).WithSync();
        else
            await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(
                        disp, 
                        (disp.Parametros.TipoAntena != null) && 
                               (disp.Parametros.TipoAntena != TipoSensorPosicao.Nenhum) ? 
                               disp.Parametros.TipoAntena.Value
                               : tipoSensor,
                        true,
                        true).WithSync();

        await TaskDispositivoControlando().WithSync();
    }
    
    protected override async Task OnRunStarting(SessaoDoDispositivo input)
    {
        // Stored before the base call so the session is available to later calls on this model.
        sessaoDoDispositivo = input;
        await base.OnRunStarting(input).WithSync();
    }

    private async Task TaskDispositivoControlando()
    {
        // Any failure of this plain lookup leads to a second attempt that creates the record if
        // needed.
        var retorno = await RepositorioDispositivoControlandoSilvicultura.Obter(Bus,
                                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
                                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade)
        .WithSync();
        
        if(retorno.TryGetValue(out var dispositivoControlando, out var error))
        {
            DispositivoControlando = dispositivoControlando;
            await TaskAlterarDispositivoControlando().WithSync();
        }
        else
        {
            // Creates the record when absent, as an IrrigacaoBlocoDeValvulas controller with a
            // length of one metre. The device identity is passed twice.
            retorno = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(Bus,
                        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
                        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
                        IdentidadeTipoControladorSilvicultura.IrrigacaoBlocoDeValvulas,
                        new Metre(1))
            .WithSync();
            
            if(retorno.TryGetValue(out dispositivoControlando, out error))
            {
                DispositivoControlando = dispositivoControlando;
                await TaskAlterarDispositivoControlando().WithSync();
            }
            else
            {
                // After both attempts fail, DispositivoControlando keeps its previous value and no
                // simulated components are configured.
                Debug.WriteLine("Erro ao Obter ou inicializar {0}", error);
                await MessageDialog.ShowAsync(error.ToString(), "Erro ao Obter ou inicializar", EventLevel.Error).WithSync();
            }
        }
    }

    /// <summary>
    /// Expects DispositivoControlando to be set already. Both callers assign it just before
    /// calling.
    /// </summary>
    private async Task TaskAlterarDispositivoControlando()
    {
        // Always the first simulated seedling irrigator.
        FabricaIdentidadeComponente.IrrigadorDeMudaSimulado identidade = FabricaIdentidadeComponente.IrrigadorDeMudaSimulado.IrrigadorDeMuda1;

        // Enables the simulated irrigator with a fresh status. Any warning other than Nenhum shows
        // a dialog and returns before identities are assigned or anything is saved.
        var avisoSimulador = await Bus.Send(new AlterarIrrigadorDeMudaManual(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
            true,
            identidade,
            new StatusIrrigadorDeMuda())).NoSync();

        if (avisoSimulador != AvisosComponenteSimulado.Nenhum)
        {
            await MessageDialog.ShowAsync(avisoSimulador.ToString(), "Erro ao Alterar Componente Simulado", EventLevel.Error).WithSync();
            return;
        }

        var ident = FabricaIdentidadeComponente.IdetidadeComponente(identidade);
        
        // Every section gets the same irrigator identity on ComponenteTeorico0.
        foreach (var secao in DispositivoControlando.Secoes)
        {
            secao.ComponenteTeorico0.IdentidadeComponente =
                ident;
        }
        
        FabricaIdentidadeComponente.SaidaTransistorSimulada saidaTransistor = FabricaIdentidadeComponente.SaidaTransistorSimulada.SaidaTransistor1;

        var avisoSaidaTransistor = await Bus.Send(new AlterarSaidaTransistorManual(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
            true,
            saidaTransistor,
            new StatusSaidaTransistor())).NoSync();

        // Returning here leaves the section identities changed in memory but not saved.
        if (avisoSaidaTransistor != AvisosComponenteSimulado.Nenhum)
        {
            await MessageDialog.ShowAsync(avisoSaidaTransistor.ToString(), "Erro ao Alterar Componente Simulado", EventLevel.Error).WithSync();
            return;
        }

        // The device-level ComponenteTeorico1 is bound to the first simulated transistor output.
        DispositivoControlando.ComponenteTeorico1.IdentidadeComponente = FabricaIdentidadeComponente.IdetidadeComponente(saidaTransistor);

        var avisosDispositivoControlando = await RepositorioDispositivoControlandoSilvicultura.Alterar(Bus,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
                DispositivoControlando).WithSync();
        // Any result other than the type's default counts as a warning and is reported, but the
        // method still completes normally.
        if (avisosDispositivoControlando != default)
            await MessageDialog.ShowAsync(avisosDispositivoControlando.ToString(), "Erro ao Alterar Dispositivo Controlando", EventLevel.Error).WithSync();
    }

    private async Task<DispositivoAplicativo<ParametrosAplicativoSilvicultura>?>
        TaskObterDispositivoAplicativo()
    {
        // Uses the session held by the application model, not sessaoDoDispositivo, and passes the
        // same device identity twice.
        var consultaDispAplicativo = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(Bus,
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.SessaoDoDispositivo.Identidade.IdentidadeDispositivo).NoSync();
        
        // The error is discarded. Returning null makes InitializeSensorPosicao select by device
        // identity instead.
        if(consultaDispAplicativo.TryGetValue(out var dispositivoAplicativo, out _))
        {
            return dispositivoAplicativo;
        }

        return null;
    }
}
