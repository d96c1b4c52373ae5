/*
 * Saves the work width and GPS-to-sensor offset chosen on this option screen, then restarts the
 * controller once if anything was written. The width goes first: when it differs from the sum of
 * the current sections, it is split evenly over the same number of sections and sent to the
 * repository. The offset follows, through a read, change and write of the stored device. Any
 * failed write ends the screen and exits the process with code 0.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas;

public partial class ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas
{
    /// <summary>
    /// Salva a largura do trabalho (seções) e o deslocamento do GPS até o sensor, e reinicia o controlador
    /// </summary>
    private async void FuncaoSalvar()
    {
        // Both the identity and the running controller are needed to read the current session;
        // without them the save is skipped with no message.
        if (this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade is null ||
            this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador is null)
            return;

        bool reiniciarControlador = false;
        var identidadeDispositivo = this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo;
        var tipoControlador = (IdentidadeTipoControladorSilvicultura)this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.IdentidadeTipoControlador.Valor;
        var sessaoDeTrabalho = this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho;
        // Previous offset, taken from the session the controller was started with, before any
        // await can change what the screen holds.
        Metre metreXAnterior = sessaoDeTrabalho.Deslocamento.X;
        Metre metreYAnterior = sessaoDeTrabalho.Deslocamento.Y;

        var largura = sessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
        // There is a tolerance of 0.01 on the total. Example: two sections of 1 m (sum 2 m)
        // against a LarguraDoTrabalho of 2.005 m are left untouched; against 3 m they become two
        // sections of 1.5 m.
        if (Math.Abs(largura - this.LarguraDoTrabalho.Value) > 0.01)
        {
            var larguras = new Metre[sessaoDeTrabalho.Secoes.Count];
            for (int i = 0; i < larguras.Length; i++)
                larguras[i] = this.LarguraDoTrabalho / sessaoDeTrabalho.Secoes.Count;

            var resultado = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(
                this.bus, identidadeDispositivo, identidadeDispositivo, tipoControlador, larguras).NoSync();
            if (!resultado.TryGetValue(out _, out var avisos))
            {
                await this.messageDialog.ShowAsync(avisos.ToString(), "Erro Trocando Secoes Fechando Aplicacao").WithSync();
                await this.Finish(Void.Value).WithSync();
                // Exit terminates the process after the screen finishes, so the lines below run
                // only when the width write succeeded.
                System.Environment.Exit(0);
            }
            reiniciarControlador = true;
        }

        if (metreXAnterior != this.MetreGpsAteOSensorX || metreYAnterior != this.MetreGpsAteOSensorY)
        {
            var resultadoObter = await RepositorioDispositivoControlandoSilvicultura.Obter(
                this.bus, identidadeDispositivo, identidadeDispositivo, tipoControlador).NoSync();
            // Only Deslocamento is replaced on the device that was read; its other fields are
            // written back as read.
            if (resultadoObter.TryGetValue(out var dispositivoControlando, out var avisosObter))
            {
                dispositivoControlando.Deslocamento = new(this.MetreGpsAteOSensorX, this.MetreGpsAteOSensorY);
                var resultadoAlterar = await RepositorioDispositivoControlandoSilvicultura.Alterar(this.bus, identidadeDispositivo, dispositivoControlando).NoSync();
                if (resultadoAlterar != AvisosDispositivoControlando.Nenhum)
                {
                    await this.messageDialog.ShowAsync(resultadoAlterar.ToString(), "Erro Trocando Deslocamento Fechando Aplicacao").WithSync();
                    await this.Finish(Void.Value).WithSync();
                    System.Environment.Exit(0);
                }
                reiniciarControlador = true;
            }
            else
                await this.messageDialog.ShowAsync(avisosObter.ToString(), "Erro Trocando Deslocamento").WithSync();
        }

        // A failed offset read leaves the flag as the width step set it, so a width change alone
        // still causes the restart.
        if (reiniciarControlador)
            await this.ReiniciarControlador().NoSync();
    }
}
