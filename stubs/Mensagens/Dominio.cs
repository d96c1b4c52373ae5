// Substituto mínimo dos tipos de domínio Solribex.Dominio.* (identidade do dispositivo, sessão, traduções).
namespace Solribex.Dominio.Mensagens.ModuloCapacidade.Dados
{
    // Identidade do dispositivo (terminal). new IdentidadeDispositivo() = o dispositivo local (Valor 0).
    public record IdentidadeDispositivo(int Valor)
    {
        public IdentidadeDispositivo() : this(0) { }
    }
}

namespace Solribex.Dominio.Mensagens.ModuloOperacao
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;

    public record IdentidadeSessaoDoDispositivo(IdentidadeDispositivo IdentidadeDispositivo, int Valor);
}

namespace Solribex.Dominio.Mensagens.ModuloValores
{
    public record TraducoesNome(string NomePortugues, string NomeEspanhol, string NomeIngles);
}
