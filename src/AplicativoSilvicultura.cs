/*
 * Base class for the silviculture application's presentation model, fixing its application
 * identity and holding the device's silviculture application record as a bindable property. It
 * passes its five presenter factories and services straight to ModeloApresentacaoAplicativo. When
 * a run starts, it awaits the base start step and then asks
 * RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar for the record for the current
 * device session. On failure it shows a dialog and navigates back. On success it stores the record
 * and applies the record's default configuration.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura
{
    public abstract class AplicativoSilvicultura<TConfig0, TConfig1, TConfig2, TConfig3, TConfig4>
        : ModeloApresentacaoAplicativo<TConfig0, TConfig1, TConfig2, TConfig3, TConfig4>
        where TConfig0 : ModeloApresentacaoConfiguracao
        where TConfig1 : ModeloApresentacaoConfiguracao
        where TConfig2 : ModeloApresentacaoConfiguracao
        where TConfig3 : ModeloApresentacaoConfiguracao
        where TConfig4 : ModeloApresentacaoConfiguracao
    {
        #region INICIO

        #region PROPRIEDADES
        /// <summary>
        /// Every subclass reports the same identity, so this cannot vary per configuration type.
        /// </summary>
        public override IdentidadeAplicativo IdentidadeAplicativo => FabricaIdentidadeAplicativo.Silvicultura;
        
        /// <summary>
        /// Backing field for DispositivoAplicativo; the constructor sets it to a new instance, so
        /// it starts non-null.
        /// </summary>
        private DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivoAplicativo;
        public DispositivoAplicativo<ParametrosAplicativoSilvicultura> DispositivoAplicativo 
        { 
            get => dispositivoAplicativo;
            private set 
            { 
                // Assigning the same instance again is a no-op and raises no change notification.
                if (dispositivoAplicativo == value) return; 
                dispositivoAplicativo = value; 
                OnPropertyChanged(); 
            } 
        }

        #endregion

        #region CONSTRUTORES

        /// <summary>
        /// The parameter order differs from the base call, where synchronizationContext comes
        /// before navigationController.
        /// </summary>
        protected AplicativoSilvicultura(
            Bus bus, 
            MessageDialog messageDialog, 
            NavigationController navigationController,
            SynchronizationContext synchronizationContext,
            Factory<PresenterBase<TConfig0, SessaoDoDispositivo, Void>> fabrica0,
            Factory<PresenterBase<TConfig1, SessaoDoDispositivo, Void>> fabrica1,
            Factory<PresenterBase<TConfig2, SessaoDoDispositivo, Void>> fabrica2,
            Factory<PresenterBase<TConfig3, SessaoDoDispositivo, Void>> fabrica3,
            Factory<PresenterBase<TConfig4, SessaoDoDispositivo, Void>> fabrica4
            )
            : base(bus, messageDialog, synchronizationContext, navigationController, fabrica0, fabrica1, fabrica2, fabrica3, fabrica4)
        {
            // Inicializar Propriedades
            DispositivoAplicativo = new();
        }

        #endregion

        #region METODOS
        /// <summary>
        /// Starting the application depends on a device application record; without one the run is
        /// abandoned instead of continuing.
        /// </summary>
        protected override async Task OnRunStarting(Void input)
        {
            // The base start step is awaited before the repository call, so everything below runs
            // after it has finished.
            await base.OnRunStarting(input).WithSync();

            // The session's IdentidadeDispositivo is passed for both identity arguments.
            var r = await RepositorioDispositivoAplicativoSilvicultura
                .ObterOuInicializar(Bus,
                SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
                SessaoDoDispositivo.Identidade.IdentidadeDispositivo).WithSync();

            // TryGetValue yields either the record in proposta or the failure in problema, whose
            // text is shown to the user.
            if (!r.TryGetValue(out var proposta, out var problema))
            {
                // Nao foi possivel iniciar o aplicativo
                await MessageDialog.ShowAsync("Dispositivo Aplicativo Nao Cadastrado", problema.ToString(), EventLevel.Informacao).WithSync();
                // Navigates back after the dialog closes, leaving DispositivoAplicativo as the
                // empty instance from the constructor.
                VoltarComBackButtonPress();
                // Returning here skips InicializarConfiguracao, so no configuration is applied on
                // failure.
                return;
            }
            // Goes through the property setter, so bound views are notified of the loaded record.
            DispositivoAplicativo = proposta;

            // Aplicar Configuracao de Aplicativo
            await InicializarConfiguracao(DispositivoAplicativo.ConfiguracaoPadrao.Valor).WithSync();
        }

        #endregion

        #endregion
    }
}
