using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos
{
	/// <summary>
	/// Base da tela de trabalho de uma configuração de aplicativo: recebe a sessão do dispositivo, inicia e finaliza o controlador.
	/// </summary>
	public abstract class ModeloApresentacaoConfiguracao : PresentationModelBase<SessaoDoDispositivo, Void>
	{
		/// <summary>
		/// Always the Silvicultura controller model, whatever base type the constructor receives.
		/// </summary>
		private readonly ModeloAplicacaoControladorSilvicultura modeloAplicacaoControlador;

		/// <summary>
		/// Construtor da tela; os três últimos argumentos ficam para modelos de outros aplicativos (Silvicultura passa null).
		/// </summary>
		protected ModeloApresentacaoConfiguracao(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControlador modeloAplicacaoControlador, object complemento1, object complemento2, object complemento3)
		{
			Bus = bus;
			MessageDialog = messageDialog;
			NavigationController = navigationController;
			MonitorDispositivos = monitorDispositivos;
			// A model of any other concrete type makes this cast throw InvalidCastException.
			this.modeloAplicacaoControlador = (ModeloAplicacaoControladorSilvicultura)modeloAplicacaoControlador;
		}

		protected Bus Bus { get; }

		protected MessageDialog MessageDialog { get; }

		protected NavigationController NavigationController { get; }

		public MonitorDispositivos MonitorDispositivos { get; }

		/// <summary>
		/// Finaliza o controlador do modelo de aplicação.
		/// </summary>
		public ICommand ComandoFinalizar => modeloAplicacaoControlador.ComandoFinalizar;

		protected abstract IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo { get; }

		#region Overrides of PresentationModelBase<SessaoDoDispositivo,Void>

		/// <summary>
		/// The session is handed to the controller model first, and then its initialize command
		/// runs with no parameter. Keep this order so the command runs with the new session already
		/// set.
		/// </summary>
		protected override Task OnRunStarting(SessaoDoDispositivo input)
		{
			modeloAplicacaoControlador.SessaoDoDispositivo = input;
			modeloAplicacaoControlador.ComandoInicializar.Execute(null);
			return Task.CompletedTask;
		}

		protected override Task OnRunFinishing()
		{
			return Task.CompletedTask;
		}

		#endregion
	}
}
