/*
 * Backs a settings screen for a valve-block irrigation controller. It copies the controller's
 * GPS-to-sensor offset into two editable Metre properties and, on save, writes a changed section
 * width and offset to the device repository over the bus. Saving runs in a fixed order: the width
 * is written through ObterOuInicializar, then ComandoAlteraParametro runs, then the offset is
 * written through Obter and Alterar. If either write succeeded, the controller is finished and
 * started again, but only when SetMonitorDispositivos has supplied a monitor. A failed width or
 * offset write shows an error and ends the process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas.Configuracao;

public class ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas : PresentationModelBase<Void,Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Stays null until SetMonitorDispositivos is called; while null, ReiniciarControlador returns
    /// at once and no restart happens after a save.
    /// </summary>
    private MonitorDispositivos? monitorDispositivos;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICommand comandoSalvar;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICommand comandoVoltar;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Metre metreGpsAteOSensorX;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Metre metreGpsAteOSensorY;
    public ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas(Bus bus, NavigationController navigationController, MessageDialog messageDialog,
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
    {
        this.bus = bus;
        NavigationController = navigationController;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.PropertyChanged += OnModeloApresentacaoControladorPropriedadeAlterada;
        // Replays a Controlador change once so the offset properties are filled straight away
        // instead of waiting for the first event; if Controlador is still null they keep their
        // default values.
        OnModeloApresentacaoControladorPropriedadeAlterada(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControlador.Controlador)));
        ComandoSalvar = new SynchronizedCommand(FuncaoSalvar, SynchronizationBehavior.Ignore, true);
        ComandoVoltar = new SynchronizedCommand(FuncaoVoltar, SynchronizationBehavior.Ignore, true);
    }

    public ICommand ComandoSalvar
    {
        get => comandoSalvar;
        set
        {
            // Assigning the same command again raises no PropertyChanged.
            if (Equals(comandoSalvar, value)) return;
            comandoSalvar = value;
            OnPropertyChanged(nameof(ComandoSalvar));
        }
    }

    public ICommand ComandoVoltar
    {
        get => comandoVoltar;
        set
        {
            if (Equals(comandoVoltar, value)) return;
            comandoVoltar = value;
            OnPropertyChanged(nameof(ComandoVoltar));
        }
    }

    public NavigationController NavigationController { get; }
    
    public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas { get; }
    
    public Metre MetreGpsAteOSensorX
    {
        get => metreGpsAteOSensorX;
        set
        {
            // Notifies only on a real change, so reloading an unchanged offset from the controller
            // raises nothing.
            if (metreGpsAteOSensorX == value) return;
            metreGpsAteOSensorX = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorX));
        }
    }
    
    public Metre MetreGpsAteOSensorY
    {
        get => metreGpsAteOSensorY;
        set
        {
            if (metreGpsAteOSensorY == value) return;
            metreGpsAteOSensorY = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorY));
        }
    }
    
    /// <summary>
    /// Must be called before saving if the controller is to be restarted after a successful write.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        monitorDispositivos = monitor;
    }
    
    /// <summary>
    /// Nothing is loaded here; all state comes from the constructor and from the controller's
    /// change events.
    /// </summary>
    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Reacts only to Controlador changes, and each one overwrites any unsaved X or Y edits with
    /// the stored offset.
    /// </summary>
    private void OnModeloApresentacaoControladorPropriedadeAlterada(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ModeloAplicacaoControlador.Controlador)) return;
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null) return;
        MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
        MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
    }
    
    /// <summary>
    /// Removes this screen from the navigation stack without saving anything.
    /// </summary>
    private async void FuncaoVoltar()
    {
        await NavigationController.PopAsync(this).WithSync();
    }
    
    private async void FuncaoSalvar()
    {
        // Without an identity or a controller there is nothing to address, so saving does nothing.
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade == null ||
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null) return;
        // Set only by a successful repository write, and it alone decides whether the controller
        // is restarted.
        bool houveSalvamentoControlador = false;
        // Captured before any write, so the check before the offset write compares against the
        // offset the controller held when the save started.
        Metre metreXAnterior = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
        Metre metreYAnterior = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
        // The width step runs only when the edited section width differs from the current
        // parameters.
        if (!Equals(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Parametros.LarguraDaSecao,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.ParametrosEditavel.LarguraDaSecao))
        {
            // A single-element array, so one section is written. For example, an edited width of
            // 2.5 becomes the array containing 2.5 m.
            Metre[] metreArray = new Metre[1];
            for (int i = 0; i < metreArray.Length; i++)
            {
                metreArray[i] = new Metre(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.ParametrosEditavel.LarguraDaSecao.Value);
            }
            // The device identity is passed for both identity arguments, and the controller type
            // value is cast to the silviculture type this repository expects.
            Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>  result = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(bus,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
                (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.IdentidadeTipoControlador.Valor,metreArray).NoSync();
            // On failure the dialog is shown, the use case finishes and Environment.Exit(0) ends
            // the process, so the flag below is never set on that path.
            if (!result.TryGetValue(out DispositivoControlando<ParametroTipoAplicacaoSilvicultura> _, out AvisosDispositivoControlando avisos))
            {
                await messageDialog.ShowAsync(avisos.ToString(), "Erro Trocando Secoes Fechando Aplicacao", EventLevel.Error).WithSync();
                await Finish(Void.Value).WithSync();
                Environment.Exit(0);
            }
            houveSalvamentoControlador = true;
        }
        // Runs whether or not the width changed, and always between the width write and the offset
        // write.
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.ComandoAlteraParametro.Execute(null);
        // A change on either axis triggers the write. For example, X staying at 1.2 while Y goes
        // from 0.5 to 0.8 still stores both values.
        if (metreXAnterior != MetreGpsAteOSensorX || metreYAnterior != MetreGpsAteOSensorY)
        {
            Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando> resultadoObter = await RepositorioDispositivoControlandoSilvicultura.Obter(bus,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo,
                (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.IdentidadeTipoControlador.Valor).NoSync();
            if (resultadoObter.TryGetValue(out DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando, out AvisosDispositivoControlando avisosObter))
            {
                // The device stores the offset as a UTM 2D position built from the two edited
                // distances.
                dispositivoControlando.Deslocamento = new PositionUtm2D(MetreGpsAteOSensorX, MetreGpsAteOSensorY);
                AvisosDispositivoControlando avisosAlterar = await RepositorioDispositivoControlandoSilvicultura.Alterar(bus,
                    ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo, dispositivoControlando).NoSync();
                // A default warnings value means the change was accepted; anything else ends the
                // process.
                if (avisosAlterar != default)
                {
                    await messageDialog.ShowAsync(avisosAlterar.ToString(), "Erro Trocando Deslocamento Fechando Aplicacao", EventLevel.Error).WithSync();
                    await Finish(Void.Value).WithSync();
                    Environment.Exit(0);
                }
                houveSalvamentoControlador = true;
            }
            else
            {
                // Unlike the write failures, a failed read only shows an error, so the method goes
                // on and may still restart if the width was saved.
                await messageDialog.ShowAsync(avisosObter.ToString(), "Erro Trocando Deslocamento", EventLevel.Error).WithSync();
            }
        }
        // The controller is restarted only after a write, so its new width or offset can take
        // effect.
        if (houveSalvamentoControlador)
        {
            await ReiniciarControlador().NoSync();
        }
    }
    /// <summary>
    /// Restarts the controller: after 500 ms it runs ComandoFinalizar, waits for the monitor to
    /// show no selected working device, then runs ComandoInicializar.
    /// </summary>
    private async Task ReiniciarControlador()
    {
        if(monitorDispositivos is null) return;
        await Task.Delay(500).NoSync();
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.ComandoFinalizar.Execute(null);
        int cont = 0;
        // Polls every 500 ms until the working-device monitor no longer has a selection, which
        // signals that the finish has completed.
        while (monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado is not null)
        {
            await Task.Delay(500).NoSync();
            cont++;
            // Counts polls 1 through 9 and keeps waiting; on the 10th, after about 5 seconds, it
            // shows an error, finishes and exits the process.
            if (cont < 10) continue;
            await messageDialog.ShowAsync("Erro trocando largura fechando aplicação", "Erro", EventLevel.Error).WithSync();
            await Finish(Void.Value).WithSync();
            Environment.Exit(0);
        }
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.ComandoInicializar.Execute(null);
    }
}
