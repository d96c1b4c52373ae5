/*
 * Saves the work width and GPS-to-sensor offset edited on the configuration screen, and restarts
 * the controller when either was written. Both values are read from the running controller's work
 * session and compared with the edited ones. A changed width or offset goes to
 * RepositorioDispositivoControlandoSilvicultura. A failed write shows the warnings, finishes the
 * screen and exits the process.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;

public partial class ModeloApresentacaoConfiguracaoMarcadorDeCovas
{
   /// <summary>
   /// Salva a largura do trabalho (seções) e o deslocamento do GPS até o sensor, e reinicia o controlador
   /// </summary>
   private async void FuncaoSalvar()
   {
      // Without an identity or a running controller there is no session to compare against, so
      // nothing is saved.
      if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade == null ||
          ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador == null)
         return;

      var reiniciarControlador = false;
      var identidadeDispositivo = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo;
      var tipoControlador = (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.IdentidadeTipoControlador.Valor;
      var sessaoDeTrabalho = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho;
      // The offset is captured before any await, so the comparison below uses the values the
      // controller started with.
      var x = sessaoDeTrabalho.Deslocamento.X;
      var y = sessaoDeTrabalho.Deslocamento.Y;

      var largura = sessaoDeTrabalho.Secoes.Sum(secao => secao.Largura.Value);
      // Widths are doubles, so a difference of 0.01 or less counts as unchanged. Example: three
      // sections summing 3.0 m against a LarguraDoTrabalho of 4.5 m give three new widths of 1.5
      // m; the section count stays the same.
      if (Math.Abs(largura - LarguraDoTrabalho.Value) > 0.01)
      {
         var larguras = new Metre[sessaoDeTrabalho.Secoes.Count];
         for (var cont = 0; cont < larguras.Length; cont++)
         {
            larguras[cont] = LarguraDoTrabalho / sessaoDeTrabalho.Secoes.Count;
         }

         var result = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(
            bus, identidadeDispositivo, identidadeDispositivo, tipoControlador, larguras).NoSync();
         if (!result.TryGetValue(out _, out var avisos))
         {
            await messageDialog.ShowAsync(avisos.ToString(), "Erro Trocando Secoes Fechando Aplicacao", EventLevel.Error).WithSync();
            await Finish(Void.Value).WithSync();
            Environment.Exit(0);
         }

         reiniciarControlador = true;
      }

      // No tolerance is applied here: any difference in X or Y triggers a read of the stored
      // device, a replacement of only Deslocamento, and a save.
      if (x != MetreGpsAteOSensorX || y != MetreGpsAteOSensorY)
      {
         var resultDispositivoControlando = await RepositorioDispositivoControlandoSilvicultura.Obter(
            bus, identidadeDispositivo, identidadeDispositivo, tipoControlador).NoSync();
         if (resultDispositivoControlando.TryGetValue(out var dispositivoControlando, out var avisosObter))
         {
            dispositivoControlando.Deslocamento = new(MetreGpsAteOSensorX, MetreGpsAteOSensorY);

            var result = await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, identidadeDispositivo, dispositivoControlando).NoSync();
            if (result != AvisosDispositivoControlando.Nenhum)
            {
               await messageDialog.ShowAsync(result.ToString(), "Erro Trocando Deslocamento Fechando Aplicacao", EventLevel.Error).WithSync();
               await Finish(Void.Value).WithSync();
               Environment.Exit(0);
            }

            reiniciarControlador = true;
         }
         else
         {
            // A failed read only shows the warnings: nothing is written, and the restart flag is
            // left as the width step set it.
            await messageDialog.ShowAsync(avisosObter.ToString(), "Erro Trocando Deslocamento", EventLevel.Error).WithSync();
         }
      }

      // The restart happens once at the end, even when both the width and the offset changed.
      if (reiniciarControlador)
      {
         await ReiniciarControlador().NoSync();
      }
   }
}
