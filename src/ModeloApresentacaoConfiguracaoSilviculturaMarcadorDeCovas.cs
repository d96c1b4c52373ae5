/*
 * Specializes the forestry configuration view model for the MarcadorDeCovas controller. The
 * constructor requires that controller type and forwards it to the base. It also keeps the
 * controller in a typed property, so members can use its own API without casting. The variant is
 * identified by configuration number 1.
 */
using System.Threading;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura
{
	public class ModeloApresentacaoConfiguracaoSilviculturaMarcadorDeCovas : ModeloApresentacaoConfiguracaoSilvicultura
	{
		public ModeloApresentacaoConfiguracaoSilviculturaMarcadorDeCovas(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
		{
			ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
		}

		/// <summary>
		/// This is the same object the base stores as ModeloAplicacaoControladorSilvicultura, typed
		/// here as the MarcadorDeCovas controller.
		/// </summary>
		public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas { get; }

		/// <summary>
		/// Number 1 distinguishes this variant; Subsolagem uses 2 and SensorDeMuda 3. A new
		/// identity is built on each read.
		/// </summary>
		protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new(IdentidadeAplicativo, 1);
	}
}
