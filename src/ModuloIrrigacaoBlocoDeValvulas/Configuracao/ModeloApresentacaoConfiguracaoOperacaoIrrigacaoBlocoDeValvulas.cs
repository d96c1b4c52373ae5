/*
 * Mirrors the controller's reported speed into VelocidadeInformacaoGps for the irrigation
 * valve-block operation screen. The constructor subscribes to the application model's
 * PropertyChanged and then calls the handler once by hand with the StatusControlador name, so the
 * value is seeded before any change is raised. After that, each StatusControlador notification
 * recomputes it, and other property names are ignored. The run lifecycle hooks do no work.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas.Configuracao;

public class ModeloApresentacaoConfiguracaoOperacaoIrrigacaoBlocoDeValvulas
    : PresentationModelBase<Void, Void>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControlador;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float velocidadeInformacaoGps;

    public ModeloApresentacaoConfiguracaoOperacaoIrrigacaoBlocoDeValvulas(
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
    )
    {
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas =
            modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
        // nameof on a member access yields only the last name, so this passes "StatusControlador",
        // the same name the handler compares against.
        EventoInformacaoGpsOnPropertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador)));
    }

    public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
    {
        get => modeloAplicacaoControlador;
        set
        {
            if (Equals(modeloAplicacaoControlador, value)) return;
            modeloAplicacaoControlador = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Setting an equal value raises no PropertyChanged, so repeated status updates with the same
    /// speed do not refresh bindings.
    /// </summary>
    public float VelocidadeInformacaoGps
    {
        get => velocidadeInformacaoGps;
        set
        {
            if (velocidadeInformacaoGps == value) return;
            velocidadeInformacaoGps = value;
            OnPropertyChanged();
        }
    }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing while the model has no controller, leaving the previous speed in place (0 at
    /// start).
    /// </summary>
    private void EventoInformacaoGpsOnPropertyChanged(object? sender, global::System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null)
        {
            return;
        }

        if (e.PropertyName == nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador))
        {
            // Speeds below 1 are shown as 0: a reading of 0.6 becomes 0, while 1.0 and 3.2 pass
            // through unchanged.
            VelocidadeInformacaoGps = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade.Value >= 1f ? ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade.Value : 0f;
        }
    }
}
