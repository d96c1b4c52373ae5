/*
 * Connects to a device over an RS232 serial link through the message bus and raises
 * PortaSerialInitialized once the link is usable or once it falls back to a simulated controller.
 * AtualizarPortaSerial refreshes the port list and settles on a port name. ConectarPortaSerial
 * then sends the connect request, and LigarPortaSerialPorCompleto runs the two in that order. On
 * success it registers three bus handlers in disposableContainer: the first position-sensor or
 * position-marker event raises PortaSerialInitialized once and releases them, while
 * controller-change events reconfigure the controller's identity. On a warning or an exception it
 * shows dialogs and raises the event straight away.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Eventos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Presentation.View;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.InicializacaoDados;

public class ComunicacaoPortaSerial
	: IDisposable
{
	private readonly MessageDialog messageDialog;
	private readonly SerialPortFactory serialPortFactory;
	/// <summary>
	/// Holds the bus handler registrations made after a successful connection;
	/// PortaSerialInitializedInvoke disposes it as well as Dispose, so the handlers can be released
	/// before this object is.
	/// </summary>
	private DisposableContainer disposableContainer = new DisposableContainer();
	public ObservableCollection<String> Portas { get; } = new();
	public Double Latitude { get; set; } = -23.0;
	public Double Longitude { get; set; } = -47.0;
	public UInt32 BaundrateSelecionado { get; private set; } = 115200;

	/// <summary>
	/// Set on every path that raises PortaSerialInitialized; PortaSerialInitializedInvoke checks it
	/// so a handler raises the event only if nothing has raised it yet.
	/// </summary>
	private Boolean inicializado = false;

	public ComunicacaoPortaSerial(Bus bus, MessageDialog messageDialog, SerialPortFactory serialPortFactory)
	{
		this.Bus = bus;
		this.messageDialog = messageDialog;
		this.serialPortFactory = serialPortFactory;
		this.IdentidadeDispositivo = new IdentidadeDispositivo();
		// An empty subscriber keeps the delegate non-null, so the direct Invoke calls below do not
		// need a null check.
		this.PortaSerialInitialized += (_, _) => { };
		this.PortaSelecionada = String.Empty;
	}

	public event EventHandler PortaSerialInitialized;

	public Bus Bus { get; set; }
	public IdentidadeDispositivo IdentidadeDispositivo { get; set; }
	public String PortaSelecionada { get; set; }
	public KilometrePerHour VelocidadeLinear { get; set; }
	public ArcDegreePerSecond VelocidadeAngular { get; set; }
	public Boolean TRCConecta { get; set; }
	public TrcControle TrcControle { get; private set; }

	public void Dispose()
	{
		this.disposableContainer.Dispose();
	}

	public async Task ConectarPortaSerial()
	{
		try
		{
			// Sends the connect request for the selected port and baud rate with the current
			// device identity, and waits for the resulting warning value.
			AvisosSessaoDoDispositivo resultConexao = await this.Bus.Send<AvisosSessaoDoDispositivo>(
				new ConectarRedeEletronica(this.IdentidadeDispositivo, new RedeDispositivo(RedeDispositivo.Tipo.SerialRS232), this.PortaSelecionada, this.BaundrateSelecionado, true)
			).WithSync();

			// Any value other than NenhumAviso counts as a failed connection: the warning text and
			// a simulated-controller notice are shown, then the caller is told initialization
			// finished.
			if (resultConexao != AvisosSessaoDoDispositivo.NenhumAviso)
			{
				_ = await this.messageDialog.ShowAsync(resultConexao.ToString(), "PortaFechada", EventLevel.Error).WithSync();
				_ = await this.messageDialog.ShowAsync("Inicializar Controlador Simulado", "PortaFechada", EventLevel.Error).WithSync();
				this.inicializado = true;
				this.TRCConecta = true;
				this.PortaSerialInitialized.Invoke(this, EventArgs.Empty);
			}
			else
			{
				// Handlers are registered only on success and all go into disposableContainer, so
				// one Dispose call releases the three of them together.
				this.disposableContainer.Add(
				this.Bus.RegisterEventHandler<StatusSensorDigitalDePosicaoAlterado>(
				new TransientEventMessageHandler<StatusSensorDigitalDePosicaoAlterado>(this.TaskStatusSensorDigitalDePosicaoAlterado)));
				this.disposableContainer.Add(
				this.Bus.RegisterEventHandler<StatusMarcadorDePosicaoAlterado>(
				new TransientEventMessageHandler<StatusMarcadorDePosicaoAlterado>(this.TaskStatusMarcadorDePosicaoAlterado)));
				this.disposableContainer.Add(
				this.Bus.RegisterEventHandler<TrcControleAlterada>(
				new TransientEventMessageHandler<TrcControleAlterada>(this.TaskTRCControleAlterado)));
			}
		}
		catch (Exception)
		{
			// Any exception thrown inside the try lands here, including one thrown by the dialogs
			// in the warning branch, and gets the same simulated-controller fallback.
			_ = await this.messageDialog.ShowAsync("Inicializar Controlador Simulado", "PortaFechada", EventLevel.Error).WithSync();
			this.inicializado = true;
			this.TRCConecta = true;
			this.PortaSerialInitialized.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Rebuilds Portas from the names the factory reports now; no work is awaited, so a completed
	/// task is returned.
	/// </summary>
	public Task AtualizarPortaSerial()
	{
		this.Portas.Clear();
		this.Portas.AddRange(this.serialPortFactory.GetPortNames());

		// If the selection is not among the listed names, including when no ports are found, it
		// falls back to "COM7"; e.g. names {"COM3"} with selection "COM5" gives "COM7".
		if (!this.Portas.Contains(this.PortaSelecionada))
			this.PortaSelecionada = "COM7";
		return Task.CompletedTask;
	}

	public async Task LigarPortaSerialPorCompleto(IdentidadeDispositivo identidadeDispositivo)
	{
		// Replaced before connecting so the connect request and later configuration commands carry
		// this identity.
		this.IdentidadeDispositivo = identidadeDispositivo;
		await this.AtualizarPortaSerial().WithSync();
		await this.ConectarPortaSerial().WithSync();
	}

	public async Task LigarPortaSerialPorCompleto()
	{
		await this.AtualizarPortaSerial().WithSync();
		await this.ConectarPortaSerial().WithSync();
	}

	/// <summary>
	/// Loops without any delay and queries the bus only when the current second exceeds the last
	/// query's second by more than 5. For example, if the last query ran at second 10, the next
	/// runs at second 16. It stops once a non-empty controller array arrives and keeps the first
	/// element in TrcControle.
	/// </summary>
	private async Task TaskObterContinuo()
	{
		Boolean procurando = true;
		ObterTodasTrcControle obter = new ObterTodasTrcControle(this.IdentidadeDispositivo);
		Int32 time = DateTime.Now.Second;
		Int32 timeInic = DateTime.Now.Second;
		while (procurando)
		{
			timeInic = DateTime.Now.Second;
			if ((timeInic - time) > 5)
			{
				time = timeInic;
				var consulta = await this.Bus.Send(obter).WithSync();
				// A warning result or an empty array leaves procurando true, so polling goes on.
				if (consulta.TryGetValue(out TrcControle[] trcControles, out AvisosTrcControle _))
					if (trcControles.Length != 0)
					{
						this.TrcControle = trcControles.FirstOrDefault();
						procurando = false;
					}
			}
		}
	}

	/// <summary>
	/// Both position handlers ignore their notification and token; any such event simply triggers
	/// PortaSerialInitializedInvoke.
	/// </summary>
	private Task TaskStatusSensorDigitalDePosicaoAlterado(StatusSensorDigitalDePosicaoAlterado notification, System.Threading.CancellationToken cancellationToken) => this.PortaSerialInitializedInvoke();
	private Task TaskStatusMarcadorDePosicaoAlterado(StatusMarcadorDePosicaoAlterado notification, System.Threading.CancellationToken cancellationtoken) => this.PortaSerialInitializedInvoke();

	/// <summary>
	/// The first call raises the event and disposes disposableContainer, which releases all three
	/// registrations, the controller-change handler included; later calls just return a completed
	/// task.
	/// </summary>
	private Task PortaSerialInitializedInvoke()
	{
		if (!this.inicializado)
		{
			this.inicializado = true;
			this.TRCConecta = true;
			this.PortaSerialInitialized.Invoke(this, EventArgs.Empty);
			this.disposableContainer.Dispose();
			return Task.CompletedTask;
		}
		else
			return Task.CompletedTask;
	}

	private async Task TaskTRCControleAlterado(TrcControleAlterada notification, System.Threading.CancellationToken cancellationToken)
	{
		// A controller already carrying the simulated-test identity is skipped, so a controller
		// that reconfiguration has already set is not configured again.
		if (notification.TrcControle.Configuracao.Identidade.Valor != IdentidadeTrcControle.Tipo.ControladorSimuladoParaTestesCOM1ProximoSerial)
		{
			await this.TaskConfigurarTRCControleFertilizacaoEletronica(notification.TrcControle).WithSync();
		}
	}

	private async Task TaskConfigurarTRCControleFertilizacaoEletronica(TrcControle trcControle)
	{
		// Changes the notification's own configuration object in place, then sends that same
		// object in the command.
		trcControle.Configuracao.Identidade = new IdentidadeTrcControle(IdentidadeTrcControle.Tipo.ControladorSimuladoParaTestesCOM1ProximoSerial);

		ConfigurarTrcControle comandoConfiguracao = new ConfigurarTrcControle(
			this.IdentidadeDispositivo,
			trcControle.IdentidadeMicrocontrolador,
			trcControle.Configuracao);

		AvisosTrcControle resultadoComandoConfiguracao = await this.Bus.Send(comandoConfiguracao).WithSync();
		// A failed configuration only writes a debug line; nothing is retried, shown or thrown.
		if (resultadoComandoConfiguracao != AvisosTrcControle.NenhumAviso)
		{
			System.Diagnostics.Debug.WriteLine("Deu Ruim ... Eletronica com falha na alteração da TRC: " + resultadoComandoConfiguracao.ToString());
		}
	}
}
