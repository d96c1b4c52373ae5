/*
 * Exposes the controller's current speed to an operation screen and refreshes it whenever the
 * application model reports that StatusControlador changed. The constructor subscribes to the
 * model and then calls the handler once, so a speed is shown immediately if a controller exists.
 * Speeds below 1.0 are shown as zero.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;

public class ModeloApresentacaoConfiguracaoOperacaoMarcadorDeCovas : PresentationModelBase<Void, Void>
{
   private ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
   private float velocidadeInformacaoGps;

   public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas
   {
      get => modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
      set
      {
         // Reassigning the same application model raises no notification.
         if (Equals(modeloAplicacaoControladorSilviculturaMarcadorDeCovas, value))
            return;

         modeloAplicacaoControladorSilviculturaMarcadorDeCovas = value;
         OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas));
      }
   }
   public float VelocidadeInformacaoGps
   {
      get => velocidadeInformacaoGps;
      set
      {
         // Exact float comparison, so only an actual change in value notifies the view.
         if (velocidadeInformacaoGps == value)
            return;

         velocidadeInformacaoGps = value;
         OnPropertyChanged(nameof(VelocidadeInformacaoGps));
      }
   }
   public ModeloApresentacaoConfiguracaoOperacaoMarcadorDeCovas(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
   {
      ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
      ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
      // nameof here gives just "StatusControlador", which is the name the handler checks for, so
      // this first call passes the filter.
      EventoInformacaoGpsOnPropertyChanged(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador)));
   }
   protected override Task OnRunStarting(Void input)
   {
      return Task.CompletedTask;
   }

   protected override Task OnRunFinishing()
   {
      return Task.CompletedTask;
   }
   private void EventoInformacaoGpsOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
   {
      // With no controller the handler returns before checking the property name, and the last
      // speed shown stays as it was.
      if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador == null)
         return;

      if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador))
         return;

      // Readings under 1.0 are clamped to zero. For example, 0.6 is shown as 0.0, while 2.3 passes
      // through unchanged.
      VelocidadeInformacaoGps = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Velocidade.Value >= 1.0f
         ? ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Velocidade.Value
         : 0.0f;
   }
}
