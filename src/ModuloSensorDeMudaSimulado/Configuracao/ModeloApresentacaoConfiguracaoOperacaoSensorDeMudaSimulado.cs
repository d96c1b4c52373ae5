/*
 * Mirrors the speed in the controller status of the application model as VelocidadeInformacaoGps,
 * showing 0 below a minimum working speed. The constructor subscribes to the model's
 * PropertyChanged and then calls the handler once, so the value is filled before any event
 * arrives. The run hooks do nothing.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado.Configuracao;

 
public class ModeloApresentacaoConfiguracaoOperacaoSensorDeMudaSimulado : PresentationModelBase<Solribex.Void, Solribex.Void>
{
    #region Private Fields

    /// <summary>
    /// Speeds below this value are shown as 0. It is compared directly with
    /// StatusControlador.Velocidade.Value, so it is in that value's unit.
    /// </summary>
    private const float velocidadeMinimaTrabalho = 1f;

    private ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda;

    private float velocidadeInformacaoGps;

    #endregion Private Fields

    #region Public Properties

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda
        ModeloAplicacaoControladorSilviculturaSensorDeMuda
    {
        get => modeloAplicacaoControladorSilviculturaSensorDeMuda;
        set
        {
            if (Equals(modeloAplicacaoControladorSilviculturaSensorDeMuda, value)) return;
            modeloAplicacaoControladorSilviculturaSensorDeMuda = value;
            OnPropertyChanged();
        }
    }

    public float VelocidadeInformacaoGps
    {
        get => velocidadeInformacaoGps;
        set
        {
            // Exact float comparison, so any change in speed, however small, raises a
            // notification.
            if (velocidadeInformacaoGps == value) return;
            velocidadeInformacaoGps = value;
            OnPropertyChanged();
        }
    }

    #endregion Public Properties

    #region Public Constructors

    public ModeloApresentacaoConfiguracaoOperacaoSensorDeMudaSimulado(
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        // A null model argument throws here, because the property is read right after it is
        // assigned.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
        // nameof yields "StatusControlador", the same name the handler filters on, so this call
        // seeds the speed from the current status.
        EventoInformacaoGpsOnPropertyChanged(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador)));
    } 

    #endregion Public Constructors

    #region Protected Methods

    protected override Task OnRunStarting(Solribex.Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    #endregion Protected Methods

    #region Private Methods


    private void EventoInformacaoGpsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Other property names and a missing controller are ignored, and the last shown speed is
        // kept.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador == null ||
            e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador
                .StatusControlador)) return;
        // With the threshold of 1, a speed of 0.6 is shown as 0, while 1 and 3.2 are shown
        // unchanged.
        VelocidadeInformacaoGps =
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade.Value >=
            velocidadeMinimaTrabalho
                ? ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade.Value
                : 0;
    }

    #endregion Private Methods
}
