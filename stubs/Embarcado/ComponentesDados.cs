// Substituto mínimo dos dados de componentes da eletrônica embarcada (assembly de mensagens do produto Solribex).
namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;

/// <summary>Identidade de um componente da eletrônica (igualdade por valor).</summary>
public record IdentidadeComponente(int Valor);

/// <summary>Identidade do tipo de um componente (entrada analógica, sensor de posição preciso, ...).</summary>
public record IdentidadeTipoComponente(int Valor);

/// <summary>Um componente conectado à eletrônica do dispositivo.</summary>
public class Componente(IdentidadeComponente identidade)
{
    public IdentidadeComponente Identidade { get; } = identidade;
}
