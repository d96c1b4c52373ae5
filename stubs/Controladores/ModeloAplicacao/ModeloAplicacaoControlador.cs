// Substituto mínimo da base dos modelos de aplicação de controlador do produto (camada ModeloAplicacao).
using System.ComponentModel;
using System.Windows.Input;

namespace Solribex.Maquina.Controladores.ModeloAplicacao;

/// <summary>Base dos modelos de aplicação: guarda o controlador em execução e avisa quando ele muda.</summary>
public abstract class ModeloAplicacaoControlador : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>O controlador em execução; null enquanto não inicializado.</summary>
    public Controlador Controlador
    {
        get;
        protected set
        {
            field = value;
            OnPropertyChanged(nameof(Controlador));
        }
    }

    protected void OnPropertyChanged(string nomePropriedade)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nomePropriedade));
}

// Comando que roda uma tarefa; o parâmetro é ignorado.
internal sealed class ComandoAplicacao : ICommand
{
    private readonly Func<Task> acao;

    public ComandoAplicacao(Func<Task> acao)
    {
        this.acao = acao;
    }

    public event EventHandler CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object parameter) => true;

    public async void Execute(object parameter) => await acao();
}
