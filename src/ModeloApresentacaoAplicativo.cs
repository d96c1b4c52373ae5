/*
 * Base presentation model for an application screen with up to five configuration screens. When
 * the screen runs, OnRunStarting asks the Bus for the device session and keeps it in
 * SessaoDoDispositivo. InicializarConfiguracao then pushes the presenter of the chosen
 * configuration, passing that session as its input. VoltarComBackButtonPress pops this screen.
 * OnRunStarting must complete before InicializarConfiguracao, or the pushed screen receives
 * whatever session is held at that moment, which is null at first.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos
{
    /// <summary>
    /// Base da tela de um aplicativo: obtém a sessão do dispositivo e abre a tela da configuração escolhida.
    /// </summary>
    public abstract class ModeloApresentacaoAplicativo<TConfig0, TConfig1, TConfig2, TConfig3, TConfig4> : PresentationModelBase<Void, Void>
        where TConfig0 : ModeloApresentacaoConfiguracao
        where TConfig1 : ModeloApresentacaoConfiguracao
        where TConfig2 : ModeloApresentacaoConfiguracao
        where TConfig3 : ModeloApresentacaoConfiguracao
        where TConfig4 : ModeloApresentacaoConfiguracao
    {
        #region CAMPOS
        /// <summary>
        /// One factory per configuration slot: slot N of InicializarConfiguracao uses fabricaN, and
        /// each presenter it yields takes the device session as input and returns nothing.
        /// </summary>
        private readonly Factory<PresenterBase<TConfig0, SessaoDoDispositivo, Void>> fabrica0;
        private readonly Factory<PresenterBase<TConfig1, SessaoDoDispositivo, Void>> fabrica1;
        private readonly Factory<PresenterBase<TConfig2, SessaoDoDispositivo, Void>> fabrica2;
        private readonly Factory<PresenterBase<TConfig3, SessaoDoDispositivo, Void>> fabrica3;
        private readonly Factory<PresenterBase<TConfig4, SessaoDoDispositivo, Void>> fabrica4;
        #endregion

        #region CONSTRUTORES
        protected ModeloApresentacaoAplicativo(
            Bus bus,
            MessageDialog messageDialog,
            SynchronizationContext synchronizationContext,
            NavigationController navigationController,
            Factory<PresenterBase<TConfig0, SessaoDoDispositivo, Void>> fabrica0,
            Factory<PresenterBase<TConfig1, SessaoDoDispositivo, Void>> fabrica1,
            Factory<PresenterBase<TConfig2, SessaoDoDispositivo, Void>> fabrica2,
            Factory<PresenterBase<TConfig3, SessaoDoDispositivo, Void>> fabrica3,
            Factory<PresenterBase<TConfig4, SessaoDoDispositivo, Void>> fabrica4)
        {
            Bus = bus;
            MessageDialog = messageDialog;
            NavigationController = navigationController;
            this.fabrica0 = fabrica0;
            this.fabrica1 = fabrica1;
            this.fabrica2 = fabrica2;
            this.fabrica3 = fabrica3;
            this.fabrica4 = fabrica4;
        }
        #endregion

        #region PROPRIEDADES
        public abstract IdentidadeAplicativo IdentidadeAplicativo { get; }

        protected Bus Bus { get; }

        protected MessageDialog MessageDialog { get; }

        protected NavigationController NavigationController { get; }

        /// <summary>
        /// Set only by OnRunStarting, and stays null if the session query never yields a value.
        /// </summary>
        public SessaoDoDispositivo SessaoDoDispositivo { get; private set; }
        #endregion

        #region METODOS
        protected override async Task OnRunStarting(Void input)
        {
            // If the query yields no session, its warnings are ignored and the previous value is
            // kept; no exception is raised here.
            var consulta = await Bus.Send(new ObterSessaoDoDispositivo()).WithSync();
            if (consulta.TryGetValue(out var sessaoDoDispositivo, out _))
                SessaoDoDispositivo = sessaoDoDispositivo;
        }

        /// <summary>
        /// Nothing is done on finishing, and the held session is not cleared.
        /// </summary>
        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Abre a tela da configuração de número <paramref name="configuracao"/> (0 a 4) com a sessão do dispositivo.
        /// </summary>
        protected async Task InicializarConfiguracao(int configuracao)
        {
            // A number outside 0 to 4 matches no case and pushes nothing, without an error. For
            // example, 2 asks fabrica2 for a presenter on this call and pushes it with the current
            // session.
            switch (configuracao)
            {
                case 0: await NavigationController.PushAsync(fabrica0.Create(), SessaoDoDispositivo).WithSync(); break;
                case 1: await NavigationController.PushAsync(fabrica1.Create(), SessaoDoDispositivo).WithSync(); break;
                case 2: await NavigationController.PushAsync(fabrica2.Create(), SessaoDoDispositivo).WithSync(); break;
                case 3: await NavigationController.PushAsync(fabrica3.Create(), SessaoDoDispositivo).WithSync(); break;
                case 4: await NavigationController.PushAsync(fabrica4.Create(), SessaoDoDispositivo).WithSync(); break;
            }
        }

        /// <summary>
        /// Volta da tela, como o botão voltar do terminal.
        /// </summary>
        protected void VoltarComBackButtonPress()
        {
            // The pop task is discarded, so this returns at once and any failure of the pop is not
            // observed here.
            _ = NavigationController.PopAsync(this);
        }
        #endregion
    }
}
