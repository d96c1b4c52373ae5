// Substituto simples da máquina (eletrônica + cadastro): o arquivo de configuração que a semeia.
using System.Text.Json;

namespace Solribex.Maquina.Simulacao;

/// <summary>Configuração lida de JSON (ex.: example/maquina.json).</summary>
public class ConfiguracaoMaquina
{
    public int Dispositivo { get; set; }
    public int Cliente { get; set; }
    public string PortaSerialEletronica { get; set; }
    public CadastroNomeado Operador { get; set; }
    public CadastroNomeado Veiculo { get; set; }
    public List<AlarmeConfigurado> Alarmes { get; set; } = new();
    public List<CadastroNomeado> ConfiguracoesAplicativo { get; set; } = new();

    private static readonly JsonSerializerOptions opcoes = new() { PropertyNameCaseInsensitive = true };

    public static ConfiguracaoMaquina Ler(string json) =>
        JsonSerializer.Deserialize<ConfiguracaoMaquina>(json, opcoes)
        ?? throw new ArgumentException("Configuração da máquina vazia.", nameof(json));
}

/// <summary>Um cadastro com número e nome (operador, veículo, configuração do aplicativo).</summary>
public class CadastroNomeado
{
    public int Id { get; set; }
    public string Nome { get; set; }
}

/// <summary>Um alarme do catálogo: número e nome por cultura (pt-BR, es-AR, en-US).</summary>
public class AlarmeConfigurado
{
    public int Numero { get; set; }
    public Dictionary<string, string> Nomes { get; set; } = new();

    public string Nome(string cultura) => Nomes.TryGetValue(cultura, out var nome) ? nome : null;
}
