/*
 * Prepares a simulated silviculture sensor device. InitializeSensorPosicao reads or creates the
 * device's application record and picks a position sensor type from its antenna setting. It then
 * loads or creates the controlling-device record and rewires that record's first section to the
 * simulated digital position sensor. Rewiring follows a fixed order: the simulator component is
 * set first, the in-memory record changes only if that succeeds, and the record is then saved
 * through the bus. OnRunStarting must run before InitializeSensorPosicao, because the fallback
 * selection path reads the stored session. Failures are shown through the message dialog.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.InicializacaoDados;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado
{
    public class ModeloApresentacaoSilviculturaSensorDeMudaSimulado : ModeloApresentacaoConfiguracaoSilviculturaSensorDeMudaSimulado
    {
        private readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;
        /// <summary>
        /// Session received in OnRunStarting. InitializeSensorPosicao reads it when no usable
        /// application record exists.
        /// </summary>
        private Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados.SessaoDoDispositivo sessaoDoDispositivo;
        /// <summary>
        /// Fallback sensor type, AntenaGPS. Nothing in this class reassigns it, so it is used
        /// whenever the record offers no other choice.
        /// </summary>
        private TipoSensorPosicao tipoSensor = TipoSensorPosicao.AntenaGPS;

        public ModeloApresentacaoSilviculturaSensorDeMudaSimulado(
            Bus bus,
            MessageDialog messageDialog,
            SynchronizationContext synchronizationContext,
            NavigationController navigationController,
            MonitorDispositivos monitorDispositivos,
            ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMudaSimulado,
            SelecaoTipoSensorPosicao selecaoTipoSensorPosicao) : base(bus, messageDialog, synchronizationContext,
            navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaSensorDeMudaSimulado)
        {
            this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
        }

        public TipoSensorPosicao TipoSensorPosicao => tipoSensor;

        private DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando;

        public DispositivoControlando<ParametroTipoAplicacaoSilvicultura> DispositivoControlando
        {
            get => dispositivoControlando;
            set { if (dispositivoControlando == value) return; dispositivoControlando = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Runs the sensor-type selection and then the controlling-device setup in sequence. The
        /// second step starts only after the selection finishes.
        /// </summary>
        public async void InitializeSensorPosicao()
        {
            DispositivoAplicativo<ParametrosAplicativoSilvicultura> disp = await TaskObterDispositivoAplicativo();
            // The lifted comparison is false when TipoAntena is null, so a null antenna takes the
            // else branch. If there is no record or the antenna is dead reckoning, tipoSensor is
            // selected for the session's device. A stored AntenaGPS is passed on together with the
            // record. A null antenna passes the record with tipoSensor.
            if (disp == null || disp.Parametros.TipoAntena == TipoSensorPosicao.DeadReckoningMotherboard)
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao, true, true);
            else
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp,
                    disp.Parametros.TipoAntena != null && disp.Parametros.TipoAntena.Value != TipoSensorPosicao.DeadReckoningMotherboard
                        ? disp.Parametros.TipoAntena.Value
                        : tipoSensor, true, true);

            await TaskDispositivoControlando();
        }

        #region Overrides of PresentationModelBase<SessaoDoDispositivo,Void>

        /// <summary>
        /// Stores the session before awaiting the base start, so it is available to later calls.
        /// </summary>
        protected override async Task OnRunStarting(Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados.SessaoDoDispositivo input)
        {
            sessaoDoDispositivo = input;
            await base.OnRunStarting(input);
        }

        #endregion

        #region DispositivosControlando
        /// <summary>
        /// Reads the existing controlling-device record. A record that is found is rewired only
        /// when the first component of section 0 is not the simulated position sensor, so a record
        /// already pointing at that sensor is left untouched. If reading fails, the record is
        /// obtained or created for the simulated sensor controller type with a single 1 m length,
        /// and it is always rewired. Section 0 must exist in either case.
        /// </summary>
        private async Task TaskDispositivoControlando()
        {
            var retorno = await RepositorioDispositivoControlandoSilvicultura.Obter(Bus, ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade);

            if (retorno.TryGetValue(out var dispositivoControlando, out var error))
            {
                DispositivoControlando = dispositivoControlando;
                if (DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente != FabricaIdentidadeComponente.IdetidadeComponente(FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.Posicao))
                    await TaskAlterarDispositivoControlando();
            }
            else
            {

                retorno = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(Bus,
                    ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo,ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo, IdentidadeTipoControladorSilvicultura.SilviculturaSensorDeMudaSimulado,
                    new Mathematics.Model.Dimensions.Length.Metre[] { new Mathematics.Model.Dimensions.Length.Metre(1d) });
                if (retorno.TryGetValue(out dispositivoControlando, out error))
                {
                    DispositivoControlando = dispositivoControlando;
                    await TaskAlterarDispositivoControlando();
                }
                else
                {
                    // An initialization failure is both logged and shown, and
                    // DispositivoControlando keeps its previous value.
                    Debug.WriteLine("Erro ao Obter ou inicializar {0}", error);
                    await MessageDialog.ShowAsync(error.ToString(), "Erro ao Obter ou inicializar", EventLevel.Error).WithSync();
                }
            }
        }

        /// <summary>
        /// The same identity constant is used for the simulator message and for the stored
        /// component identity, which keeps the two in step.
        /// </summary>
        private async Task TaskAlterarDispositivoControlando()
        {
            const FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado identidade = FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.Posicao;



            // Registers the simulated position sensor on the device with a default status. Any
            // warning other than Nenhum aborts before the record is touched.
            AvisosComponenteSimulado avisoSimulador = await Bus.Send(new AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo,true, identidade, new StatusSensorDigitalDePosicao())).NoSync();
            if (avisoSimulador != AvisosComponenteSimulado.Nenhum)
            {
                await MessageDialog.ShowAsync(avisoSimulador.ToString(), "Erro ao Alterar Componente Simulado", EventLevel.Error).WithSync();
                return;
            }
            // Reached only after the simulator accepted the component, so on this path the stored
            // record does not reference a component the simulator refused.
            DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente = FabricaIdentidadeComponente.IdetidadeComponente(identidade);


            // Persists the changed record. A warning is shown, but the in-memory change is not
            // rolled back.
            AvisosDispositivoControlando retorno = await RepositorioDispositivoControlandoSilvicultura.Alterar(Bus, ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo, DispositivoControlando);
            if (retorno != AvisosDispositivoControlando.Nenhum)
                await MessageDialog.ShowAsync(retorno.ToString(), "Erro ao Alterar Dispositivo Controlando", EventLevel.Error).WithSync();

        }

        /// <summary>
        /// Uses the application model's session device identity for both identity arguments. Any
        /// error is dropped and null is returned, which InitializeSensorPosicao treats the same as
        /// a dead-reckoning antenna.
        /// </summary>
        private async Task<DispositivoAplicativo<ParametrosAplicativoSilvicultura>> TaskObterDispositivoAplicativo()
        {
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(Bus, ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.SessaoDoDispositivo.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.SessaoDoDispositivo.Identidade.IdentidadeDispositivo).NoSync();

            if (consultaDispAplicativo.TryGetValue(out var dispositivoAplicativo, out var error))
            {
                return dispositivoAplicativo;
            }

            return null;
        }

        #endregion
    }
}
