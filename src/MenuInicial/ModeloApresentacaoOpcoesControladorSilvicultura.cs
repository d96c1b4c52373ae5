/*
 * Presentation model for a silviculture options screen whose only behaviour of its own is a back
 * command. It hands the messaging bus, dialog, navigation controller, synchronization context and
 * five presenter factories unchanged to the AplicativoSilvicultura base. The back command, when
 * executed, pops this instance off the navigation controller.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Input;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using System.Threading;

using Solribex;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Apresentacao.ModeloApresentacao;
using Void = Solribex.Void;




namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial
{
    /// <summary>
    /// The first two type arguments are the same sensor model, matching fabrica0 and fabrica1,
    /// which share one factory type.
    /// </summary>
    public class ModeloApresentacaoOpcoesControladorSilvicultura : AplicativoSilvicultura<
         ModeloApresentacaoSilviculturaSensorDeMuda,
         ModeloApresentacaoSilviculturaSensorDeMuda,
         ModeloApresentacaoSilviculturaSensorDeMudaSimulado,
         ModeloApresentacaoSilviculturaMarcadorDeCovas,
         ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>
    {
        /// <summary>
        /// Arguments go to the base in the same order they arrive, so fabrica0 through fabrica4
        /// line up with the five generic type arguments in sequence.
        /// </summary>
        public ModeloApresentacaoOpcoesControladorSilvicultura(
            Bus bus,
            MessageDialog messageDialog,
            NavigationController navigationController,
            SynchronizationContext synchronizationContext,
            Factory<PresenterBase<ModeloApresentacaoSilviculturaSensorDeMuda, SessaoDoDispositivo, Void>> fabrica0,
            Factory<PresenterBase<ModeloApresentacaoSilviculturaSensorDeMuda, SessaoDoDispositivo, Void>> fabrica1,
            Factory<PresenterBase<ModeloApresentacaoSilviculturaSensorDeMudaSimulado, SessaoDoDispositivo, Void>> fabrica2,
            Factory<PresenterBase<ModeloApresentacaoSilviculturaMarcadorDeCovas, SessaoDoDispositivo, Void>> fabrica3,
            Factory<PresenterBase<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas, SessaoDoDispositivo, Void>> fabrica4
        ) : base(bus, messageDialog, navigationController, synchronizationContext, fabrica0, fabrica1, fabrica2, fabrica3, fabrica4)
        {

            // Assigned through the property, so bindings get a change notification.
            // SynchronizedCommand runs TaskBtnVoltar with the EnqueueIfIddle behaviour.
            BtnVoltar = new SynchronizedCommand(
                TaskBtnVoltar,
            SynchronizationBehavior.EnqueueIfIddle, true);
        }


        
       
        /// <summary>
        /// Hidden in the debugger so only the BtnVoltar property shows.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand btnVoltar;
        
        public ICommand BtnVoltar
        {
            get => btnVoltar;
            set
            {
                // object.Equals also covers a null on either side, so reassigning the same
                // command, or null over null, raises no notification.
                if (object.Equals(btnVoltar, value))
                    return;
                btnVoltar = value;
                // The string must match the property name exactly or bindings to BtnVoltar will
                // not refresh.
                base.OnPropertyChanged("BtnVoltar");
            }
        }
        
        /// <summary>
        /// Passes this instance to PopAsync and awaits it, so the command's task finishes only
        /// after the pop completes.
        /// </summary>
        private async Task TaskBtnVoltar()
        {await NavigationController.PopAsync(this).WithSync();
        }
    }
}
