/*
 * Presentation model for the options screen of the simulated seedling sensor. It exposes the
 * sensor's controller application model for binding, along with a single command for leaving the
 * application. That command finalizes the simulated sensor's main presentation model and then pops
 * that model from navigation, returning a SessaoDoDispositivo result type.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado.Configuracao;

public class ModeloApresentacaoOpcoesSensorDeMudaSimulado : PresentationModelBase<Void, Void>
{
    private readonly NavigationController navigationController;
    /// <summary>
    /// The screen being closed. This options model holds it so that it can finalize the screen and
    /// remove it from navigation.
    /// </summary>
    private readonly ModeloApresentacaoSilviculturaSensorDeMudaSimulado modeloApresentacaoSilviculturaSensorDeMudaSimulado;
    private ICommand _comandoSairAplicacao;

    public ModeloApresentacaoOpcoesSensorDeMudaSimulado(ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda,
                                           NavigationController navigationController,
                                           ModeloApresentacaoSilviculturaSensorDeMudaSimulado modeloApresentacaoSilviculturaSensorDeMudaSimulado)
    {
        this.navigationController                  = navigationController;
        this.modeloApresentacaoSilviculturaSensorDeMudaSimulado = modeloApresentacaoSilviculturaSensorDeMudaSimulado;
        this.ModeloAplicacaoControladorSilviculturaSensorDeMuda   = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        // The command wraps FuncaoSairDaAplicacao, so executing it from the view runs the
        // finalize-then-pop sequence.
        this.ComandoSairAplicacao           = new SynchronizedCommand(this.FuncaoSairDaAplicacao);
    }

    public ICommand ComandoSairAplicacao
    {
        get => _comandoSairAplicacao;
        set
        {
            if (Equals(_comandoSairAplicacao, value)) return;
            _comandoSairAplicacao = value;
            this.OnPropertyChanged();
        }
    }

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    private async void FuncaoSairDaAplicacao()
    {
        // Finalizing before the pop stops the simulated sensor before its screen leaves the
        // navigation stack.
        modeloApresentacaoSilviculturaSensorDeMudaSimulado.ComandoFinalizar.Execute(null);
        // Awaiting with WithSync resumes on the synchronized context after the pop completes.
        await this.navigationController.PopAsync<SessaoDoDispositivo>(modeloApresentacaoSilviculturaSensorDeMudaSimulado).WithSync();
    }
}
