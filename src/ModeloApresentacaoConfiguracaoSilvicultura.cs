/*
 * Shared base view model for the forestry configuration screens. It passes the bus, dialog,
 * synchronization context, navigation, device monitor and application controller to
 * ModeloApresentacaoConfiguracao, with the last three base arguments null, and keeps the
 * controller in a typed property. It exposes observable collections of polygon, line and point
 * shape info, and two shape maps that raise change notifications for bindings. Its two commands
 * run virtual tasks that subclasses may override. FuncaoVoltar shuts the screen down and returns
 * to the device session page.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura
{
	public abstract class ModeloApresentacaoConfiguracaoSilvicultura : ModeloApresentacaoConfiguracao
	{
		protected ModeloApresentacaoConfiguracaoSilvicultura(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilvicultura modeloAplicacaoControladorSilvicultura) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilvicultura, null, null, null)
		{
			ModeloAplicacaoControladorSilvicultura = modeloAplicacaoControladorSilvicultura;

			// Both maps start as empty Undefined maps, so bindings have a map object before any
			// shape is assigned.
			ShapeMap = new ShapeMap(ShapeType.Undefined);
			ShapeMapKdTree = new ShapeMap(ShapeType.Undefined);

			// Each command wraps its virtual task. The base versions complete immediately, so the
			// commands do nothing unless a subclass overrides them.
			ComandoObterEletronica = new SynchronizedCommand(TaskObterEletronica, SynchronizationBehavior.UI_NO_WAIT);
			ComandoAlterarEletronica = new SynchronizedCommand(TaskAlterarEletronica, SynchronizationBehavior.UI_NO_WAIT);
		}
		
		public ModeloAplicacaoControladorSilvicultura ModeloAplicacaoControladorSilvicultura { get; }
		public ObservableCollection<InformacaoShapePoligono> ColecaoDeInformacaoShapePoligono { get; } = new();
		public ObservableCollection<InformacaoShapeLinha> ColecaoDeInformacaoShapeLinha { get; } = new();
		public ObservableCollection<InformacaoShapePonto> ColecaoDeInformacaoShapePonto { get; } = new();
		public ICommand ComandoObterEletronica { get; }
		public ICommand ComandoAlterarEletronica { get; }

		private ShapeMap _ShapeMap;
		public ShapeMap ShapeMap 
		{
			get => _ShapeMap; 
			set
			{
				// Uses object.Equals, so assigning an equal map raises no PropertyChanged and
				// bound views are not refreshed needlessly.
				if (Equals(_ShapeMap, value))
					return;

				_ShapeMap = value;

				OnPropertyChanged(nameof(ShapeMap));
			}
		}

		private ShapeMap _ShapeMapKdTree;
		public ShapeMap ShapeMapKdTree 
		{
			get => _ShapeMapKdTree;
			set
			{
				if (Equals(_ShapeMapKdTree, value))
					return;

				_ShapeMapKdTree = value;

				OnPropertyChanged(nameof(ShapeMapKdTree));
			}
		}

		/// <summary>
		/// Subclasses combine this identity with their own number to build
		/// IdentidadeConfiguracaoAplicativo.
		/// </summary>
		protected IdentidadeAplicativo IdentidadeAplicativo => FabricaIdentidadeAplicativo.Silvicultura;

		public async Task FuncaoVoltar()
        {
			// Runs in this order: finish through the inherited command with a null parameter, stop
			// device monitoring, then pop this view model back to SessaoDoDispositivo.
			ComandoFinalizar.Execute(null);

			MonitorDispositivos.Parar();

			await NavigationController.PopAsync<SessaoDoDispositivo>(this).WithSync();
		}

        /// <summary>
        /// Both default to a completed task, so overriding is optional.
        /// </summary>
        protected virtual Task TaskAlterarEletronica() => Task.CompletedTask;

		protected virtual Task TaskObterEletronica() => Task.CompletedTask;
	}
}
