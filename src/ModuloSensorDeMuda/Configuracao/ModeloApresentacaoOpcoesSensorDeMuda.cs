/*
 * Presentation model for a sensor options screen whose only behaviour is an exit command. Running
 * the command pops the silviculture sensor presentation model that was passed in at construction
 * off the navigation stack. It takes no input, produces no output, and both lifecycle hooks
 * complete immediately.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.InicializacaoDados;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda.Configuracao
{
    public class ModeloApresentacaoOpcoesSensorDeMuda : PresentationModelBase<Void,Void>
    {
        private readonly NavigationController navigationController;
        private readonly ModeloApresentacaoSilviculturaSensorDeMuda modeloApresentacaoSilviculturaSensorDeMuda;

        public ModeloApresentacaoOpcoesSensorDeMuda(ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda,
            NavigationController navigationController,
            ModeloApresentacaoSilviculturaSensorDeMuda modeloApresentacaoSilviculturaSensorDeMuda)
        {
            this.navigationController = navigationController;
            this.modeloApresentacaoSilviculturaSensorDeMuda = modeloApresentacaoSilviculturaSensorDeMuda;
            ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;

            ComandoSairAplicacao = new SynchronizedCommand(FuncaoSairDaAplicacao);
        }

        private ICommand comandoSairAplicacao;
        public ICommand ComandoSairAplicacao
        {
            get => comandoSairAplicacao;
            // Assigning the same instance does nothing and raises no change notification.
            set { if (Equals(comandoSairAplicacao, value)) return; comandoSairAplicacao = value; OnPropertyChanged(); }
        }

        public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

        protected override Task OnRunStarting(Void input) => Task.CompletedTask;

        protected override Task OnRunFinishing() => Task.CompletedTask;

        /// <summary>
        /// Pops the silviculture sensor model injected at construction, not this options model,
        /// from the navigation controller, and the awaited navigation is passed through WithSync.
        /// </summary>
        async void FuncaoSairDaAplicacao() => await navigationController.PopAsync(modeloApresentacaoSilviculturaSensorDeMuda).WithSync();
    }
}
