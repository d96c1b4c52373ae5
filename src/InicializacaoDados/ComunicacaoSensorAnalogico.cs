/*
 * Connects to an embedded device over a message bus through a serial port, then finds its analog
 * inputs and sets up an analog precise-position sensor from them. A
 * LigarSensorPosicaoAnalogicoPorCompleto overload fills in the device identity, port or baud rate
 * and calls ConectarPortaSerial. That method sends the connect command and registers a handler for
 * analog-input status notifications. The first notification runs BuscarAnalogicas and then
 * ConectarSensorPosicaoAnalogico. Later notifications only update the X or Y input status.
 * Non-zero results from bus commands are shown as critical dialogs instead of stopping the flow,
 * and Dispose releases the handler registration.
 */
namespace Solribex.Maquina.Controladores.ModeloApresentacao
{
    using System.Collections.ObjectModel;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Framework.Infraestrutura.Native;
    using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;
    using Solribex.Maquina.Embarcado.Componentes.Mensagens;
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica;
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Dados;
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Eventos;
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico;
    using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
    using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
    using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
    using Solribex.Mathematics.Model.Dimensions.Speed;
    using Solribex.Mathematics.Model.Geographic;
    using Solribex.Presentation.View;

    namespace Aplicativos.Silvicultura.InicializacaoDados
    {
        /// <summary>
        /// Holds the state that all steps share: the device identity sent in every bus message, the
        /// chosen port and baud rate, and the axis inputs that discovery fills and the position
        /// setup reads.
        /// </summary>
        public class ComunicacaoSensorAnalogico : IDisposable
        {
            private readonly MessageDialog messageDialog;

            private readonly SerialPortFactory serialPortFactory;

            private DisposableContainer disposableContainer;

            /// <summary>
            /// Set by the first status notification so that discovery and sensor setup run once.
            /// Nothing here resets it, so later notifications only update statuses.
            /// </summary>
            private bool inicializado;

            public Bus Bus { get; set; }

            public Dominio.Mensagens.ModuloCapacidade.Dados.IdentidadeDispositivo IdentidadeDispositivo { get; set; }

            public ObservableCollection<string> Portas { get; } = [];

            /// <summary>
            /// Default latitude in degrees, sent as the sensor position by
            /// ConectarSensorPosicaoAnalogico unless it is changed before that runs.
            /// </summary>
            public double Latitude { get; set; } = -23;

            public double Longitude { get; set; } = -47;

            public EntradaAnalogica EntradaAnalogicaEixoX { get; set; } = new();

            public EntradaAnalogica EntradaAnalogicaEixoY { get; set; } = new();

            public EntradaAnalogica EntradaAnalogicaEixoZ { get; set; } = new();

            public KilometrePerHour VelocidadeLinear { get; set; }

            public ArcDegreePerSecond VelocidadeAngular { get; set; }

            public bool PosicaoConectado { get; set; }

            /// <summary>
            /// Default for the overloads without parameters; only the DispositivoAplicativo
            /// overload replaces it, with its own Baudrate or 115200 when that is null.
            /// </summary>
            public uint BaundrateSelecionado { get; private set; } = 115200;

            public string PortaSelecionada { get; set; } = string.Empty;

            public ObservableCollection<IdentidadeComponente> SensoresAnalogicos { get; } = [];

            /// <summary>
            /// ValidarConfigEntradaAnalogica compares input configurations against this exact
            /// instance by reference, not by value.
            /// </summary>
            public ConfiguracaoEntradaAnalogica ConfiguracaoEntradaAnalogicaPadrao { get; private set; } = new();

            public SensorPosicaoPreciso SensorPosicaoPrecisoAnalogico { get; private set; } = new();

            public event EventHandler SensorAnalogicoInitialized;

            public ComunicacaoSensorAnalogico(Bus bus, MessageDialog messageDialog, SerialPortFactory serialPortFactory)
            {
                Bus = bus;

                this.messageDialog = messageDialog;
                this.serialPortFactory = serialPortFactory;

                disposableContainer = [];
                IdentidadeDispositivo = new Dominio.Mensagens.ModuloCapacidade.Dados.IdentidadeDispositivo();

                // An empty handler means the event always has a subscriber, so it can be raised
                // without a null check.
                SensorAnalogicoInitialized += (_, _) => { };
            }

            public async Task ConectarPortaSerial()
            {
                // Desligar is sent as true together with the serial network type, the selected
                // port and the baud rate; a result of zero means success.
                var resultConexao = await Bus.Send(new ConectarRedeEletronica(
                    IdentidadeDispositivo,
                    new Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados.RedeDispositivo(Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados.RedeDispositivo.Tipo.Serial),
                    PortaSelecionada,
                    BaundrateSelecionado,
                    Desligar: true));

                if (resultConexao != 0)
                {
                    await messageDialog.ShowAsync(
                               resultConexao.ToString(),
                               "PortaFechada",
                               EventLevel.Critical,
                               MessageDialogResult.Ok);
                }

                // Registered even when the connection failed. Each call adds one more
                // registration, so after two calls every notification reaches the handler twice.
                disposableContainer.Add(Bus.RegisterEventHandler<StatusEntradaAnalogicaAlterado>(TaskStatusEntradaAnalogicaAlterado));
            }

            public Task AtualizarPortaSerial()
            {
                Portas.Clear();
                Portas.AddRange(serialPortFactory.GetPortNames());
                // Picks the first port found, or "dev/ttyHSL0" when the factory returns no names.
                PortaSelecionada = Portas.FirstOrDefault("dev/ttyHSL0");

                return Task.CompletedTask;
            }

            public async Task BuscarAnalogicas()
            {
                var consulta = await Bus.Send(new ObterTodosComponentesConectados(IdentidadeDispositivo, FabricaIdentidadeTipoComponente.EntradaAnalogica));

                // If the query fails, the previous list and axis identities stay as they were.
                if (consulta.TryGetValue(out Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados.Componente[]? componentes, out var aviso))
                {
                    SensoresAnalogicos.Clear();
                    SensoresAnalogicos.AddRange(componentes.Select(x => x.Identidade));

                    // Axes are assigned only when at least three inputs exist. Identity values 11,
                    // 12 and 13 map to X, Y and Z. With inputs 11 and 12 only, nothing is
                    // assigned; with 11 to 14, input 14 is ignored.
                    if (SensoresAnalogicos.Count >= 3)
                    {
                        foreach (var item in SensoresAnalogicos)
                        {
                            if (item.Valor == 11)
                            {
                                EntradaAnalogicaEixoX.Identidade = item;
                            }
                            else if (item.Valor == 12)
                            {
                                EntradaAnalogicaEixoY.Identidade = item;
                            }
                            else if (item.Valor == 13)
                            {
                                EntradaAnalogicaEixoZ.Identidade = item;
                            }
                        }
                    }
                }
            }

            public async Task ConectarSensorPosicaoAnalogico()
            {
                var avisos = await Bus.Send(new AlterarSensorPosicaoPrecisoAnalogico(
                            IdentidadeDispositivo,
                            new Position2D(new ArcDegree(Latitude), new ArcDegree(Longitude))));

                // The linear and angular speeds are sent as a separate command after the position.
                var aviso = await Bus.Send(new AlterarSensorPosicaoPrecisoAnalogico(IdentidadeDispositivo, VelocidadeLinear, VelocidadeAngular));

                // Y is passed before X. If BuscarAnalogicas assigned nothing, these are the
                // identities of the default EntradaAnalogica objects.
                var avisoEixos = await Bus.Send(new AlterarSensorPosicaoPrecisoAnalogico(IdentidadeDispositivo, EntradaAnalogicaEixoY.Identidade, EntradaAnalogicaEixoX.Identidade));
                // Only one error is reported, chosen in this order: speed, then position, then
                // axes. For example, speed 0, position 5 and axes 7 give 5; speed 0, position 0
                // and axes 7 give 7.
                if (aviso == 0)
                    aviso = avisos != 0 ? avisos : avisoEixos;

                // The dialog does not stop setup; the component query still runs.
                if (aviso != 0)
                {
                    await messageDialog.ShowAsync(
                        aviso.ToString(),
                        "Erro na Inicializacao do Sensor Posicao Preciso Analogico",
                        EventLevel.Critical,
                        MessageDialogResult.Ok);
                }

                var consulta = await Bus.Send(new ObterTodosComponentesConectados(IdentidadeDispositivo, FabricaIdentidadeTipoComponente.SensorPosicaoPreciso));

                // A failed query and an empty result both end setup here, with PosicaoConectado
                // left false and the event not raised.
                if (!consulta.TryGetValue(out Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados.Componente[]? componentes, out var error) || componentes.Length == 0)
                {
                    await messageDialog.ShowAsync(error.ToString(), "Erro: Nenhum sensor de posicao encontrado", EventLevel.Critical, MessageDialogResult.Ok);
                    return;
                }

                // When several position sensors are connected, the last one in the returned array
                // is used.
                SensorPosicaoPrecisoAnalogico.Identidade = componentes.LastOrDefault().Identidade;
                PosicaoConectado = true;
                // Raised only after a sensor identity has been stored and PosicaoConectado is set.
                SensorAnalogicoInitialized(this, EventArgs.Empty);
            }

            /// <summary>
            /// Sets the identity, reloads the port list, which resets the selected port to the
            /// first one found, and then connects.
            /// </summary>
            public async Task LigarSensorPosicaoAnalogicoPorCompleto(Dominio.Mensagens.ModuloCapacidade.Dados.IdentidadeDispositivo identidadeDispositivo)
            {
                IdentidadeDispositivo = identidadeDispositivo;

                await AtualizarPortaSerial();
                await ConectarPortaSerial();
            }

            /// <summary>
            /// Takes the port and baud rate from the application parameters and skips the port
            /// refresh, so a stored port is kept even if it is not currently listed.
            /// </summary>
            public async Task LigarSensorPosicaoAnalogicoPorCompleto(Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo.DispositivoAplicativo<Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos.ParametrosAplicativoSilvicultura> dispositivoAplicativo)
            {
                IdentidadeDispositivo = dispositivoAplicativo.Identidade.IdentidadeDispositivo;
                PortaSelecionada = dispositivoAplicativo.Parametros.Porta ?? "dev/ttyHSL0";
                BaundrateSelecionado = dispositivoAplicativo.Parametros.Baudrate ?? 115200;

                await ConectarPortaSerial();
            }


            /// <summary>
            /// Uses whatever identity is already set; otherwise it matches the overload that takes
            /// an identity.
            /// </summary>
            public async Task LigarSensorPosicaoAnalogicoPorCompleto()
            {
                await AtualizarPortaSerial();
                await ConectarPortaSerial();
            }

            public void Dispose()
            {
                disposableContainer.Dispose();
            }

            #region Entrada Analogico
            /// <summary>
            /// Fetches each discovered input and replaces the X or Y object with the fetched one,
            /// then pushes the default configuration to it. Inputs with other values, including Z,
            /// are fetched but left unchanged.
            /// </summary>
            public async Task TaskConfiguracaoEntradaAnalogica()
            {
                if (SensoresAnalogicos is not null && SensoresAnalogicos.Any())
                {
                    foreach (var identidade in SensoresAnalogicos)
                    {
                        var consulta = await Bus.Send(new ObterEntradaAnalogica(IdentidadeDispositivo, identidade));

                        // A failed lookup shows the raw query result and moves on to the next
                        // input.
                        if (!consulta.TryGetValue(out EntradaAnalogica? componente, out var aviso))
                        {
                            await messageDialog.ShowAsync(
                                consulta.ToString(),
                                "Erro ao Consultar EntAnal: " + identidade?.ToString(),
                                EventLevel.Critical,
                                MessageDialogResult.Ok);
                            continue;
                        }

                        if (componente.Identidade.Valor == 11)
                        {
                            EntradaAnalogicaEixoX = componente;

                            await ValidarConfigEntradaAnalogica(EntradaAnalogicaEixoX);
                        }
                        else if (componente.Identidade.Valor == 12)
                        {
                            EntradaAnalogicaEixoY = componente;

                            await ValidarConfigEntradaAnalogica(EntradaAnalogicaEixoY);
                        }
                    }
                }
            }

            private async Task TaskStatusEntradaAnalogicaAlterado(
                StatusEntradaAnalogicaAlterado notification,
                CancellationToken cancellationToken)
            {
                // The notification that starts initialization is consumed by it; its status is not
                // applied to any axis.
                if (!inicializado)
                {
                    inicializado = true;

                    await BuscarAnalogicas();

                    await ConectarSensorPosicaoAnalogico();
                  
                    return;
                }

                // Notifications are matched against the identities stored in the X and Y objects;
                // all others are ignored.
                if (notification.IdentidadeComponente == EntradaAnalogicaEixoX.Identidade)
                {
                    EntradaAnalogicaEixoX.Status = notification.StatusEntradaAnalogica;
                }
                else if (notification.IdentidadeComponente == EntradaAnalogicaEixoY.Identidade)
                {
                    EntradaAnalogicaEixoY.Status = notification.StatusEntradaAnalogica;
                }
            }

            private async Task ValidarConfigEntradaAnalogica(EntradaAnalogica entradaAnalogica)
            {
                // Skipped only when the input holds this very instance. An equal but separate
                // configuration object is still sent again.
                if (ReferenceEquals(entradaAnalogica.Configuracao, ConfiguracaoEntradaAnalogicaPadrao))
                {
                    return;
                }

                // Replaces the input's configuration on the device with the default; the local
                // entradaAnalogica object is not updated.
                var consulta = await Bus.Send(new ConfigurarEntradaAnalogica(
                    IdentidadeDispositivo,
                    entradaAnalogica.Identidade,
                    ConfiguracaoEntradaAnalogicaPadrao));

                if (consulta != 0)
                {
                    await messageDialog.ShowAsync(
                        consulta.ToString(),
                        "Erro na Configurar",
                        EventLevel.Critical,
                        MessageDialogResult.Ok);
                }
            }
            #endregion
        }
    }
}
