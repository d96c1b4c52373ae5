/*
 * Specializes the forestry configuration view model for the SensorDeMuda controller. The
 * constructor requires that controller type and forwards it to the base. It also keeps the
 * controller in a typed property, so members can reach it without casting. The variant is
 * identified by configuration number 3.
 */
using System.Threading;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura
{
	public class ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda : ModeloApresentacaoConfiguracaoSilvicultura
	{
		public ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaSensorDeMuda)
		{
			ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
		}

		/// <summary>
		/// This is the same object the base stores as ModeloAplicacaoControladorSilvicultura, typed
		/// here as the SensorDeMuda controller.
		/// </summary>
		public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }
		
		/// <summary>
		/// Number 3 distinguishes this variant; MarcadorDeCovas uses 1 and Subsolagem 2. A new
		/// identity is built on each read.
		/// </summary>
		protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new(IdentidadeAplicativo, 3);
	}
}
