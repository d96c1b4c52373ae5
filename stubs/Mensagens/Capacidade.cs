// Substituto mínimo das mensagens de capacidade do produto (Solribex.Maquina.Mensagens.ModuloCapacidade.*): aplicativos, operadores, veículos, trabalhos.
namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados
{
    public record IdentidadeAplicativo(int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados
{
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;

    // Valor: 1 Sensor de Muda, 2 Subsolagem, 3 Marcador de Covas, 4 Irrigação Bloco de Válvulas (como na tela inicial).
    public record IdentidadeConfiguracaoAplicativo(IdentidadeAplicativo IdentidadeAplicativo, int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados
{
    // Rede eletrônica do dispositivo.
    public class RedeDispositivo
    {
        public RedeDispositivo(Tipo tipoRede) => TipoRede = tipoRede;

        public Tipo TipoRede { get; }

        public enum Tipo
        {
            Serial,
            SerialRS232,
        }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo
{
    public enum AvisosDispositivoAplicativo
    {
        Ok = 0,
        DispositivoAplicativoInexistente,
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Operadores.Dados
{
    public record IdentidadeOperador(int Valor);

    public class Operador
    {
        public IdentidadeOperador Identidade { get; set; }
        public string Nome { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Operadores
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Operadores.Dados;

    public enum AvisosOperador
    {
        Ok = 0,
        OperadorNaoEncontrado,
    }

    public record ObterOperador(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeOperador Identidade)
        : IMessage<Result<Operador, AvisosOperador>>;
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Veiculos.Dados
{
    public record IdentidadeVeiculo(int Valor);

    public class Veiculo
    {
        public IdentidadeVeiculo Identidade { get; set; }
        public string Nome { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Veiculos
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Veiculos.Dados;

    public enum AvisosVeiculo
    {
        Ok = 0,
        VeiculoNaoEncontrado,
    }

    public record ObterVeiculo(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeVeiculo Identidade)
        : IMessage<Result<Veiculo, AvisosVeiculo>>;
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;

    public record IdentidadeTrabalho(IdentidadeDispositivo IdentidadeDispositivo, int Valor)
    {
        public IdentidadeTrabalho() : this(null, 0) { }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados
{
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
    using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;

    // Classe (não record) porque o produto expõe Clone(); igualdade pelo trabalho.
    public class IdentidadeTrabalhoPorAplicacao
    {
        public IdentidadeTrabalhoPorAplicacao(IdentidadeTrabalho identidadeTrabalho) => IdentidadeTrabalho = identidadeTrabalho;

        public IdentidadeTrabalho IdentidadeTrabalho { get; }

        public IdentidadeTrabalhoPorAplicacao Clone() => new(IdentidadeTrabalho);

        public override bool Equals(object obj) => obj is IdentidadeTrabalhoPorAplicacao outra && Equals(outra.IdentidadeTrabalho, IdentidadeTrabalho);

        public override int GetHashCode() => IdentidadeTrabalho?.GetHashCode() ?? 0;
    }

    // Forma armazenada (não genérica) do trabalho por aplicação; as metas e resumos ficam como object.
    public class TrabalhoPorAplicacao
    {
        public TrabalhoPorAplicacao(IdentidadeTrabalhoPorAplicacao identidade) => Identidade = identidade;

        public IdentidadeTrabalhoPorAplicacao Identidade { get; set; }
        public IdentidadeCliente IdentidadeCliente { get; set; }
        public InformacaoSerializada InformacaoPlanejamento { get; set; }
        public InformacaoSerializada InformacaoExecucao { get; set; }
        public DateTime? DataInicio { get; set; }
        public DateTime? DataFim { get; set; }
        public object MetaSensor { get; set; }
        public object MetaAlarme { get; set; }
        public object MetaIndicador { get; set; }
        public object ResumoSensor { get; set; }
        public object ResumoAlarme { get; set; }
        public object ResumoIndicador { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;

    public enum AvisosTrabalhoPorAplicacao
    {
        Ok = 0,
        TrabalhoInexistente,
        InformacaoInexistente,
    }

    public record AlterarTrabalhoPorAplicacao(IdentidadeDispositivo IdentidadeDispositivo, TrabalhoPorAplicacao TrabalhoPorAplicacao)
        : IMessage<AvisosTrabalhoPorAplicacao>;
}
