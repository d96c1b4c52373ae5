/*
 * Exposes the controller's GPS speed for display, showing any reading below 1 as 0. The
 * constructor subscribes to the application model's PropertyChanged. It then calls the handler
 * once by hand with "StatusControlador", so the speed is filled in before the first real change
 * arrives. Only that property name triggers a refresh, and nothing is read while Controlador is
 * null.
 */
using System.ComponentModel;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda.Configuracao;

public class ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda : PresentationModelBase<Void, Void>
{
    private ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda;

    private float velocidadeInformacaoGps;

    public ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda(ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        // The subscription stays on the model passed to the constructor. Assigning another model
        // through the property later does not move it.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
        EventoInformacaoGpsOnPropertyChanged(this, new PropertyChangedEventArgs("StatusControlador"));
    }

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda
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
            // The comparison is an exact float comparison, so any difference in value raises
            // PropertyChanged.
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

    private void EventoInformacaoGpsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador is null) return;

        // A speed of 0.6 is shown as 0, 1 is kept as 1, and 3.2 is kept as 3.2.
        if (e.PropertyName == "StatusControlador")
            VelocidadeInformacaoGps = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade.Value >= 1
                ? ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade.Value
                : 0;
    }
}
