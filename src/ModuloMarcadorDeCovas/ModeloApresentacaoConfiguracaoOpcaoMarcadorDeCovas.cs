/*
 * Presentation model for a planting-hole marker configuration screen. It copies the controller's
 * work-session settings into three bindable lengths: the total working width and the X and Y
 * offsets from the GPS to the sensor. These are refreshed each time the application model reports
 * a change to Controlador, and once during construction. A restart routine finalizes the
 * controller and waits for the device monitor to report no selected device before initializing it
 * again. If that wait runs out, it closes the application.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas;

public partial class ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Used with the dialog during restart; the dialog reports a failed wait before the process
    /// exits.
    /// </summary>
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Stays null until SetMonitorDispositivos is called, and while null the restart routine does
    /// nothing.
    /// </summary>
    private MonitorDispositivos? monitorDispositivos;
    private ICommand _comandoSalvar;
    private Metre _larguraDoTrabalho;
    private Metre _metreGpsAteOSensorX;
    private Metre _metreGpsAteOSensorY;
    public ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas(Bus bus,
                                               MessageDialog messageDialog,
                                               ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
        // Subscribing before the manual call below means later controller swaps keep the lengths
        // in sync.
        this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.PropertyChanged += this.OnModeloApresentacaoControladorPropriedadeAlterada;
        // Invokes the handler with a synthetic Controlador event so an already-present controller
        // fills the lengths immediately. If Controlador is still null, the lengths keep their
        // defaults.
        this.OnModeloApresentacaoControladorPropriedadeAlterada(this, new PropertyChangedEventArgs(nameof(this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador)));
        this.ComandoSalvar = new SynchronizedCommand(this.FuncaoSalvar);
    }
    public ICommand ComandoSalvar
    {
        get => _comandoSalvar;
        set
        {
            // The equality guard skips PropertyChanged when the same instance is assigned again,
            // so bound views are not refreshed needlessly.
            if (Equals(_comandoSalvar, value)) return;
            _comandoSalvar = value;
            this.OnPropertyChanged();
        }
    }
    public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas { get; }
    public Metre LarguraDoTrabalho
    {
        get => _larguraDoTrabalho;
        set
        {
            // Metre values are compared with ==, so setting an equal length raises no
            // notification.
            if (_larguraDoTrabalho == value) return;
            _larguraDoTrabalho = value;
            this.OnPropertyChanged();
        }
    }
    public Metre MetreGpsAteOSensorX
    {
        get => _metreGpsAteOSensorX;
        set
        {
            if (_metreGpsAteOSensorX == value) return;
            _metreGpsAteOSensorX = value;
            this.OnPropertyChanged();
        }
    }
    public Metre MetreGpsAteOSensorY
    {
        get => _metreGpsAteOSensorY;
        set
        {
            if (_metreGpsAteOSensorY == value) return;
            _metreGpsAteOSensorY = value;
            this.OnPropertyChanged();
        }
    }
    /// <summary>
    /// The monitor is supplied after construction rather than injected, so a restart is possible
    /// only after this call.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        monitorDispositivos = monitor;
    }
    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }
    private void OnModeloApresentacaoControladorPropriedadeAlterada(object sender, PropertyChangedEventArgs e)
    {
        // Changes to other properties of the application model are ignored; only a replaced
        // controller triggers a refresh.
        if (e.PropertyName != nameof(this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador))
            return;
        if (this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador is null)
            return;
        // Working width is the sum of every section's width in metres, and no sections gives 0.
        // For example, sections of 1.5 and 2.0 produce 3.5 m.
        var larguraTotal = this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
        this.LarguraDoTrabalho      = new Metre(larguraTotal);
        this.MetreGpsAteOSensorX    = this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
        this.MetreGpsAteOSensorY    = this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
    }
    private async Task ReiniciarControlador()
    {
        if (this.monitorDispositivos is null)
            return;
        // Finalize must come first, since the loop below waits for that shutdown to clear the
        // selected working device.
        this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.ComandoFinalizar.Execute(null);
        int tentativas = 0;
        // Polls every 500 ms. After the tenth failed check, roughly 5 s, it shows an error,
        // finishes this model and terminates the process, so the loop never runs further.
        while (this.monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado != null)
        {
            await Task.Delay(500).NoSync();
            tentativas++;
            if (tentativas < 10)
                continue;
            await this.messageDialog.ShowAsync("Erro trocando largura fechando aplicação", "Erro").WithSync();
            await this.Finish(Void.Value).WithSync();
            System.Environment.Exit(0);
        }
        // Reached only once no device is selected, so initialization starts from a stopped
        // controller.
        this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.ComandoInicializar.Execute(null);
    }
}
