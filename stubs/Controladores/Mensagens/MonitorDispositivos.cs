// Substituto mínimo do monitor de dispositivos em trabalho da camada de controladores do produto (Controladores.Mensagens).
using System.Collections.ObjectModel;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme;
using Solribex.Maquina.Mensagens.ModuloOperacao.DispositivosTrabalhando.Dados;

namespace Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;

/// <summary>O dispositivo controlando que está em trabalho agora (null quando nenhum).</summary>
public class MonitorDispositivosTrabalhando
{
    public DispositivoTrabalhando Selecionado { get; internal set; }
}

/// <summary>Os dispositivos em trabalho na aplicação, com os seus alarmes e telemetrias.</summary>
public class MonitorDispositivosTrabalhandoPorAplicacao
{
    public ObservableCollection<DispositivoTrabalhandoPorAplicacao> DispositivosTrabalhandoPorAplicacao { get; } = new();
}

/// <summary>
/// Mostra quais controladores estão em trabalho (os modelos de aplicação avisam ao iniciar e ao finalizar)
/// e junta os alarmes que ocorrem no dispositivo ao dispositivo em trabalho.
/// </summary>
public class MonitorDispositivos
{
    private readonly Bus bus;
    private IDisposable assinaturaAlarmes;

    public MonitorDispositivos(Bus bus)
    {
        this.bus = bus;
    }

    public MonitorDispositivosTrabalhando MonitorDispositivosTrabalhando { get; } = new();

    public MonitorDispositivosTrabalhandoPorAplicacao MonitorDispositivosTrabalhandoPorAplicacao { get; } = new();

    /// <summary>Passa a receber os alarmes do dispositivo (sem efeito se já recebe).</summary>
    private void Iniciar()
    {
        assinaturaAlarmes ??= bus.RegisterEventHandler<ApontamentoAlarmeOcorrido>(AoOcorrerAlarme);
    }

    /// <summary>Deixa de receber os alarmes do dispositivo.</summary>
    public void Parar()
    {
        assinaturaAlarmes?.Dispose();
        assinaturaAlarmes = null;
    }

    /// <summary>O controlador <paramref name="identidade"/> começou a trabalhar.</summary>
    internal void MostrarTrabalhando(IdentidadeDispositivoControlando identidade)
    {
        Iniciar();
        var dispositivos = MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao;
        dispositivos.Clear();
        dispositivos.Add(new DispositivoTrabalhandoPorAplicacao { Identidade = identidade });
        MonitorDispositivosTrabalhando.Selecionado = new DispositivoTrabalhando { Identidade = identidade };
    }

    /// <summary>O controlador <paramref name="identidade"/> parou de trabalhar.</summary>
    internal void RemoverTrabalhando(IdentidadeDispositivoControlando identidade)
    {
        var dispositivos = MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao;
        var dispositivo = dispositivos.FirstOrDefault(d => Equals(d.Identidade, identidade));
        if (dispositivo != null)
            dispositivos.Remove(dispositivo);
        if (Equals(MonitorDispositivosTrabalhando.Selecionado?.Identidade, identidade))
            MonitorDispositivosTrabalhando.Selecionado = null;
    }

    private Task AoOcorrerAlarme(ApontamentoAlarmeOcorrido ocorrido, CancellationToken cancellationToken)
    {
        var dispositivos = MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao;
        if (dispositivos.Count == 0) return Task.CompletedTask;

        dispositivos[0].ColecaoApontamentoAlarme.Alarmes.Add(ocorrido.Apontamento);
        dispositivos[0].ColecaoApontamentoAlarmeResumido.Alarmes.Add(ocorrido.ApontamentoResumido);
        return Task.CompletedTask;
    }
}
