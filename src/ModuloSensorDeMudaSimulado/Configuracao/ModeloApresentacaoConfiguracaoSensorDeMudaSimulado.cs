/*
 * Lets the user edit the work width and GPS-to-sensor offsets of a silviculture seedling-sensor
 * controller, then writes the changes back over the bus and restarts the controller. The
 * constructor subscribes to the application model's PropertyChanged and refreshes at once, copying
 * the section-width sum and the X/Y offset from the controller's work session into the editable
 * properties. Saving applies the distance parameter, then the width split evenly across sections,
 * then the offset, and restarts the controller once if either of the last two changed. The restart
 * needs SetMonitorDispositivos to have been called first; without it the restart is skipped.
 */
using System.ComponentModel;
using System.Windows.Input;
using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.ParametroControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.ParametroControlador.SensorDeMuda;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado.Configuracao;

public class ModeloApresentacaoConfiguracaoSensorDeMudaSimulado : PresentationModelBase<Void, Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Set only through SetMonitorDispositivos; while it is null, ReiniciarControlador returns
    /// immediately and saved width or offset changes are not followed by a restart.
    /// </summary>
    private MonitorDispositivos monitorDispositivos;

    public ModeloApresentacaoConfiguracaoSensorDeMudaSimulado(Bus bus, MessageDialog messageDialog,
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged += OnModeloApresentacaoControladorPropriedadeAlterada;
        // Invoking the handler directly loads the current values at construction; if Controlador
        // is still null, the properties keep their defaults until a later change event.
        OnModeloApresentacaoControladorPropriedadeAlterada(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador)));
        // FuncaoSalvar is async void, so executing the command returns before the bus writes and
        // restart finish.
        ComandoSalvar = new SynchronizedCommand(
            () => FuncaoSalvar());
    }

    public ICommand ComandoSalvar
    {
        get => field;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda
    {
        get;
    }

    /// <summary>
    /// Holds the total width across all sections; on save it is divided equally among the existing
    /// sections.
    /// </summary>
    public Metre LarguraDoTrabalho
    {
        get => field;
        set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public Metre MetreGpsAteOSensorX
    {
        get => field;
        set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }
    
    public Metre MetreGpsAteOSensorY
    {
        get => field;
        set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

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
        // Only a change of Controlador triggers a refresh, which overwrites any unsaved edits in
        // the three properties.
        if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador)) return;
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador is null) return;
        // Example: sections of 1.5 m and 2.5 m give a LarguraDoTrabalho of 4 m.
        var largura = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador
            .SessaoDeTrabalho.Secoes
            .Sum(x => x.Largura.Value);
        LarguraDoTrabalho = new Metre(largura);
        MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador
            .ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
        MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador
            .ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
    }

    private async void FuncaoSalvar()
    {
        // Without an identity or a controller there is nothing to address on the bus, so nothing
        // is saved.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade is null 
            || ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador is null)
        {
            return;
        }
        
        // The parameter command runs only when the edited distance differs from the stored one.
        if (!Equals(ModeloAplicacaoControladorSilviculturaSensorDeMuda.ParametrosEditavel.Distancia,
                ModeloAplicacaoControladorSilviculturaSensorDeMuda.Parametros.Distancia))
        {
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoAlteraParametro.Execute(default);
        }

        var recarregar = false;
        // Current values are read before any write so they can be compared with the edited
        // properties.
        var deslocamentoXAtual = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador
            .SessaoDeTrabalho.Deslocamento.X;
        var deslocamentoYAtual = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador
            .SessaoDeTrabalho.Deslocamento.Y;
        var larguraAtual = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador
            .SessaoDeTrabalho.Secoes
            .Sum(x => x.Largura.Value);
        // The 0.01 m tolerance ignores rounding noise: a current 4.0 m against an edited 4.005 m
        // counts as unchanged.
        if (Math.Abs(larguraAtual - LarguraDoTrabalho.Value) > 0.01)
        {
            var secoes = new Metre[ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count];
            for (var i = 0; i < secoes.Length; i++)
            {
                // Equal split: 6 m over 3 sections gives 2 m each, whatever the previous
                // per-section widths were.
                secoes[i] = LarguraDoTrabalho / ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count;
            }

            // Both identity arguments are the same device identity; the call returns the device
            // record built with the new section widths or the warnings explaining why not.
            var resultado =
                await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(bus,
                    ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                    ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                    (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaSensorDeMuda
                        .IdentidadeTipoControlador.Valor, secoes).NoSync();
            // A failure here is treated as fatal: the warnings are shown, the presentation
            // finishes and the process exits with code 0.
            if (!resultado.TryGetValue(out var dispositivosControlando, out var avisosDispositivoControlando))
            {
                await messageDialog
                    .ShowAsync(avisosDispositivoControlando.ToString(), "Erro Trocando Secoes Fechando Aplicacao",
                        EventLevel.Error)
                    .WithSync();
                await Finish(Void.Value).WithSync();
                Environment.Exit(0);
            }

            recarregar = true;
        }

        // Offsets are compared exactly, without the tolerance used for the width.
        if (deslocamentoXAtual != MetreGpsAteOSensorX || deslocamentoYAtual != MetreGpsAteOSensorY)
        {
            // The stored record is read first so only Deslocamento changes and its other fields
            // are written back as read.
            var resultadoObterAntesAlterar = await RepositorioDispositivoControlandoSilvicultura
                .Obter(bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                    (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaSensorDeMuda
                        .IdentidadeTipoControlador.Valor).NoSync();
            if (resultadoObterAntesAlterar.TryGetValue(out var dispositivoControlando, out var avisosObter))
            {
                dispositivoControlando.Deslocamento = new(MetreGpsAteOSensorX, MetreGpsAteOSensorY);
                var resultadoAlterar = await RepositorioDispositivoControlandoSilvicultura
                    .Alterar(bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, dispositivoControlando).NoSync();
                // Alterar yields default on success; any other value is an error and ends the
                // process like the width failure.
                if (resultadoAlterar != default)
                {
                    await messageDialog
                        .ShowAsync(resultadoAlterar.ToString(),
                            "Erro Trocando Deslocamento Fechando Aplicacao", EventLevel.Error).WithSync();
                    await Finish(Void.Value).WithSync();
                    Environment.Exit(0);
                }
                recarregar = true;
            }
            else
            {
                // A failed read is not fatal: the message is shown and this branch does not
                // request a restart.
                await messageDialog.ShowAsync(avisosObter.ToString(), "Erro Trocando Deslocamento", EventLevel.Error).WithSync();
            }
        }

        // A single restart covers both a width change and an offset change.
        if (recarregar)
        {
            await ReiniciarControlador().NoSync();
        }
    }

    /// <summary>
    /// Stops the controller, waits until the monitor reports no selected working device, then
    /// starts it again.
    /// </summary>
    private async Task ReiniciarControlador()
    {
        if (monitorDispositivos is null) return;
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoFinalizar.Execute(default);
        var cont = 0;
        // Polls every 500 ms; after the tenth wait (about 5 seconds) it shows an error and exits
        // the application instead of starting the controller.
        while (monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado is not null)
        {
            await Task.Delay(500).NoSync();
            ++cont;
            if (cont < 10)
            {
                continue;
            }

            await messageDialog.ShowAsync("Erro trocando largura fechando aplicação", "Erro",
                EventLevel.Error).WithSync();
            await Finish(Void.Value).WithSync();
            Environment.Exit(0);
        }

        // Reached only after the selection has cleared, so the controller starts with the newly
        // saved configuration.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoInicializar.Execute(default);
    }
}
