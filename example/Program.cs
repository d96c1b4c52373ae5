// O início: faz a parte do shell do terminal e faz o papel da sua tela no console (linhas lidas da entrada padrão).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo.Aplicativos;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.DependencyInversion;
using Solribex.Maquina.Simulacao;
using Solribex.Presentation.View;

namespace Silvicultura.Exemplo;

/// <summary>
/// Console entry point. It installs ContextoConsole, builds the service provider from a JSON
/// configuration, and starts the application without awaiting it. It then gives standard input to
/// Tela until input ends or the line "sair" arrives, and disposes the provider last.
/// </summary>
public static class Program
{
    public static async Task Main(string[] args)
    {
        // Como a tela do shell: continuações e métodos async void rodam num contexto que mostra os erros em vez de derrubar o processo.
        SynchronizationContext.SetSynchronizationContext(new ContextoConsole());
        // Declared outside the try so it is still in scope after it. The catch returns, so the
        // provider is always assigned when execution reaches Tela.
        IServiceProvider provider;
        try
        {
            // The first argument is the configuration path, or maquina.json beside the executable.
            // A missing or unreadable file throws into the catch below, and Main ends after
            // printing the error.
            var caminho = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "maquina.json");
            provider = Composicao.Criar(File.ReadAllText(caminho), new ControladorModeloApresentacaoAplicativoSilviculturaRegistration());
            var aplicativo = provider.GetRequiredService<AplicativoSilvicultura>();
            // Iniciar is not awaited, so the shell loop runs alongside the application.
            // ContinueWith only reports how it ended, and Mensagem unwraps the AggregateException
            // to the innermost error.
            _ = aplicativo.Iniciar(CancellationToken.None).ContinueWith(t => Console.WriteLine(
                t.IsFaulted ? "Aplicativo encerrado com erro: " + Tela.Mensagem(t.Exception) : "Aplicativo encerrado"));
        }
        catch (Exception e)
        {
            Console.WriteLine("Erro ao iniciar: " + Tela.Mensagem(e));
            return;
        }
        Console.WriteLine("Comandos: <Comando> | <Metodo> [args] | Nome=valor | Nome.Sub | abrir <Tipo> | voltar-topo | alarme <N> | gps <lat> <lon> <km/h> | sair");
        // Returns only at end of input or on "sair". Disposal on the next line waits for it, so
        // the models stay alive while the shell uses them.
        await new Tela(provider).Executar(Console.In);
        // The provider is disposed only if it implements IDisposable. An error during disposal is
        // printed instead of escaping Main.
        try { (provider as IDisposable)?.Dispose(); } catch (Exception e) { Console.WriteLine("Erro ao encerrar: " + Tela.Mensagem(e)); }
    }
}

/// <summary>A tela do shell no console: mostra o modelo no topo da navegação e aplica as linhas digitadas a ele.</summary>
public sealed class Tela
{
    /// <summary>
    /// Modulo returns the first fragment found in a type name, so order matters.
    /// "SensorDeMudaSimulado" comes before "SensorDeMuda"; a name containing the longer fragment
    /// would otherwise be classed under the shorter one.
    /// </summary>
    private static readonly string[] Modulos = { "SensorDeMudaSimulado", "IrrigacaoBlocoDeValvulas", "MarcadorDeCovas", "SensorDeMuda", "Subsolagem" };
    private readonly IServiceProvider provider;
    private readonly NavigationController navegacao;
    /// <summary>
    /// The assembly whose types Abrir searches by name.
    /// </summary>
    private readonly Assembly aplicativo = typeof(ControladorModeloApresentacaoAplicativoSilviculturaRegistration).Assembly;
    private object aba;          // modelo aberto com "abrir" (uma aba da página do módulo)
    /// <summary>
    /// The navigation top seen at the last check. AcompanharTopo compares against it by reference
    /// to notice navigation.
    /// </summary>
    private object topoAnterior;

    public Tela(IServiceProvider provider)
    {
        this.provider = provider;
        navegacao = provider.GetRequiredService<NavigationController>();
    }

    /// <summary>
    /// The model being shown and edited. An open tab wins over the navigation top; the value is
    /// null when neither exists.
    /// </summary>
    private object Exibido => aba ?? navegacao.Topo;

    /// <summary>
    /// Read-apply-print loop. Each non-empty trimmed line is echoed, checked against navigation,
    /// applied, allowed to settle and then reprinted. An exception from one line is printed and the
    /// loop continues.
    /// </summary>
    public async Task Executar(TextReader entrada)
    {
        await Assentar();
        Imprimir();
        string linha;
        // Ends when ReadLine returns null or the line, ignoring surrounding spaces, is "sair".
        while ((linha = entrada.ReadLine()) != null && linha.Trim() != "sair")
        {
            linha = linha.Trim();
            if (linha.Length == 0) continue;
            Console.WriteLine("> " + linha);
            // Runs before applying, so a tab opened over an earlier top is dropped if navigation
            // changed after the last print.
            AcompanharTopo();
            try { await Aplicar(linha); }
            catch (Exception e) { Console.WriteLine("Erro: " + Mensagem(e)); }
            await Assentar();
            Imprimir();
        }
    }

    /// <summary>
    /// Tries the forms in a fixed order: built-in words, assignment, command property, method,
    /// property read. The line is trimmed and non-empty, so palavras[0] always exists.
    /// </summary>
    private async Task Aplicar(string linha)
    {
        var palavras = linha.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var modelo = Exibido;
        // An assignment needs a space-free path before the first '='. For example,
        // "Vazao.Valor=3,5" assigns, while "Metodo a=b" reaches the method branch instead.
        var igual = linha.IndexOf('=');
        // Built-in words come first, so they work even with no screen shown. "gps" parses with the
        // invariant culture, and a bad number throws to Executar. "alarme" with a non-integer
        // falls through to the model lookups. A command runs with a null parameter, and a null
        // command does nothing. Method calls get the remaining words, and a property read needs a
        // single word whose first dotted segment is a property.
        if (palavras[0] == "voltar-topo") aba = null;
        else if (palavras[0] == "abrir" && palavras.Length > 1) Abrir(palavras[1]);
        else if (palavras[0] == "alarme" && palavras.Length > 1 && int.TryParse(palavras[1], out var numero))
            await provider.GetRequiredService<MaquinaSimulada>().ReportarAlarme(numero);
        else if (palavras[0] == "gps" && palavras.Length > 3)
            await provider.GetRequiredService<MaquinaSimulada>().ReportarGps(double.Parse(palavras[1], CultureInfo.InvariantCulture),
                double.Parse(palavras[2], CultureInfo.InvariantCulture), float.Parse(palavras[3], CultureInfo.InvariantCulture));
        else if (modelo == null) Console.WriteLine("nenhuma tela aberta");
        else if (igual > 0 && !linha[..igual].Contains(' ')) Atribuir(modelo, linha[..igual].Trim(), linha[(igual + 1)..].Trim());
        else if (Propriedades(modelo.GetType()).FirstOrDefault(p => Mesmo(p.Name, palavras[0]) && typeof(ICommand).IsAssignableFrom(p.PropertyType)) is { } comando)
            ((ICommand)comando.GetValue(modelo))?.Execute(null);
        else if (Metodos(modelo.GetType()).Where(m => Mesmo(m.Name, palavras[0])).ToList() is { Count: > 0 } sobrecargas)
            await Invocar(modelo, sobrecargas, palavras[1..]);
        else if (palavras.Length == 1 && Propriedades(modelo.GetType()).Any(p => Mesmo(p.Name, linha.Split('.')[0])))
        {
            // Walks a dotted path such as "A.B". It reads B from the object returned by A.
            var (alvo, propriedade) = Resolver(modelo, linha);
            Console.WriteLine($"{linha} = {Valor(propriedade.GetValue(alvo))}");
        }
        else Console.WriteLine("comando desconhecido");
    }

    // Espera o trabalho assíncrono assentar: um instante e depois até o topo da navegação ficar estável.
    private async Task Assentar()
    {
        // Waits 200 ms, then samples Topo every 100 ms. It stops at the first pair of equal
        // references, after at most 20 samples, so the worst case is about 2.2 s.
        await Task.Delay(200);
        for (var i = 0; i < 20; i++)
        {
            var topo = navegacao.Topo;
            await Task.Delay(100);
            if (ReferenceEquals(topo, navegacao.Topo)) break;
        }
        AcompanharTopo();
    }

    // Quando o topo da navegação muda, a aba aberta sobre o topo anterior deixa de ser mostrada.
    private void AcompanharTopo()
    {
        // Compares by reference. The tab is dropped on any change of top, and topoAnterior is
        // always refreshed.
        if (!ReferenceEquals(topoAnterior, navegacao.Topo)) aba = null;
        topoAnterior = navegacao.Topo;
    }

    /// <summary>
    /// Prints a header with the model's type and its tab status. It then lists non-command
    /// properties with their values, the command names, and method signatures as Metodos finds
    /// them.
    /// </summary>
    private void Imprimir()
    {
        var modelo = Exibido;
        Console.WriteLine();
        if (modelo == null) { Console.WriteLine("=== (nenhuma tela) ==="); return; }
        var tipo = modelo.GetType();
        Console.WriteLine($"=== Tela: {tipo.Name}{(aba != null ? $" (aba sobre {navegacao.Topo?.GetType().Name})" : "")} ===");
        var propriedades = Propriedades(tipo).ToList();
        foreach (var p in propriedades.Where(p => !typeof(ICommand).IsAssignableFrom(p.PropertyType)))
        {
            string valor;
            object bruto = null;
            // A getter that throws shows an inline error instead of stopping the print. bruto then
            // stays null, so the error text can be truncated.
            try { valor = Valor(bruto = p.GetValue(modelo)); } catch (Exception e) { valor = "<erro: " + Mensagem(e) + ">"; }
            // Os itens de uma coleção aparecem por inteiro; outro valor longo é cortado.
            Console.WriteLine($"  {p.Name} = {(valor.Length > 200 && bruto is string or not IEnumerable ? valor[..200] + "..." : valor)}");
        }
        var comandos = propriedades.Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType)).Select(p => p.Name).ToList();
        if (comandos.Count > 0) Console.WriteLine("  Comandos: " + string.Join(", ", comandos));
        foreach (var m in Metodos(tipo))
            Console.WriteLine($"  Método: {m.Name}({string.Join(", ", m.GetParameters().Select(x => x.ParameterType.Name + " " + x.Name))})");
    }

    /// <summary>
    /// Returns public, non-indexed instance properties with a public getter. It keeps one property
    /// per name, so a property hidden with "new" appears once and name lookups stay unambiguous.
    /// </summary>
    private static IEnumerable<PropertyInfo> Propriedades(Type tipo) =>
        tipo.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetMethod is { IsPublic: true } && p.GetIndexParameters().Length == 0)
            .GroupBy(p => p.Name).Select(g => g.First());

    // Os métodos públicos que uma view chama: os da hierarquia do próprio modelo, sem acessores, sem o que é do framework.
    private static IEnumerable<MethodInfo> Metodos(Type tipo)
    {
        // The model's type and its bases, stopping at object or at the first framework type.
        var hierarquia = new List<Type>();
        for (var t = tipo; t != null && !DoFramework(t); t = t.BaseType) hierarquia.Add(t);
        // Filters out accessors and operators, Dispose and Deconstruct. The GetBaseDefinition
        // check also drops overrides of methods first declared outside the hierarchy, such as
        // ToString.
        return hierarquia
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            .Where(m => !m.IsSpecialName && !m.Name.StartsWith('<') && m.Name is not ("Dispose" or "Deconstruct")
                        && hierarquia.Contains(m.GetBaseDefinition().DeclaringType));
    }

    /// <summary>
    /// A type with no namespace is compared as "" and counts as the model's own type.
    /// </summary>
    private static bool DoFramework(Type t) =>
        t == typeof(object) || (t.Namespace ?? "").StartsWith("Solribex.Presentation") || (t.Namespace ?? "").StartsWith("Solribex.Framework");

    // Chama um método como a view: tipos do contêiner vêm do provedor; tipos simples vêm das palavras, em ordem.
    private async Task Invocar(object modelo, List<MethodInfo> sobrecargas, string[] palavras)
    {
        // Picks the overload whose count of simple parameters is closest to the word count; ties
        // keep list order. With the word "5", overloads (int) and (int, int) score 0 and 1, so
        // (int) wins.
        var metodo = sobrecargas.OrderBy(m => Math.Abs(m.GetParameters().Count(p => Simples(p.ParameterType)) - palavras.Length)).First();
        var parametros = metodo.GetParameters();
        // A last simple parameter of type string takes all remaining words. For (int n, string
        // texto), "3 muda torta" gives n=3 and texto="muda torta".
        var ultimoSimples = parametros.LastOrDefault(p => Simples(p.ParameterType));
        var argumentos = new List<object>();
        var i = 0;
        foreach (var p in parametros)
        {
            // Simple parameters use the words in order. Other parameters try the container.
            // Anything still missing gets its declared default, then default(T) for value types,
            // else null.
            if (Simples(p.ParameterType) && i < palavras.Length)
                argumentos.Add(Converter(p == ultimoSimples && p.ParameterType == typeof(string) ? string.Join(" ", palavras[i..]) : palavras[i], p.ParameterType));
            else
                argumentos.Add((Simples(p.ParameterType) ? null : provider.GetService(p.ParameterType))
                               ?? (p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null));
            // Only simple parameters advance the word index, so container parameters consume no
            // words.
            if (Simples(p.ParameterType)) i++;
        }
        // A method that does not return a Task prints nothing. A Task gets five seconds; after
        // that it is left running and the shell moves on.
        if (metodo.Invoke(modelo, argumentos.ToArray()) is not Task tarefa) return;
        if (await Task.WhenAny(tarefa, Task.Delay(5000)) != tarefa) { Console.WriteLine("(a tarefa continua em andamento)"); return; }
        await tarefa;
        // A generic return type is read as Task<T>, and its Result is fetched by reflection after
        // the await.
        if (metodo.ReturnType.IsGenericType) Console.WriteLine("resultado: " + Valor(tarefa.GetType().GetProperty("Result")!.GetValue(tarefa)));
    }

    // "abrir Tipo": um modelo registrado que a página do módulo embute como aba, de preferência do módulo atual.
    private void Abrir(string nome)
    {
        var modulo = Modulo(navegacao.Topo?.GetType().Name);
        // Ranks an exact case-insensitive name first, then types in the current top's module, then
        // others, with shorter names first. With a top in "Subsolagem", "XSubsolagem" ranks ahead
        // of "XMarcadorDeCovas".
        var candidatos = aplicativo.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.Name.Contains(nome, StringComparison.OrdinalIgnoreCase))
            .OrderBy(t => Mesmo(t.Name, nome) ? 0 : Modulo(t.Name) == modulo ? 1 : 2).ThenBy(t => t.Name.Length);
        foreach (var tipo in candidatos)
        {
            // A type not registered in the container yields null, and the next candidate is tried.
            var modelo = provider.GetService(tipo);
            if (modelo == null) continue;
            // The container's MonitorDispositivos, which may be null, is passed when the model
            // declares that setter.
            tipo.GetMethod("SetMonitorDispositivos", new[] { typeof(MonitorDispositivos) })
                ?.Invoke(modelo, new[] { provider.GetService(typeof(MonitorDispositivos)) });
            // Como a view da aba ao ser mostrada (os relatórios carregam assim).
            tipo.GetMethod("RunOnRunStarting", Type.EmptyTypes)?.Invoke(modelo, null);
            // Set only after setup, so an exception from the invoked methods leaves the previous
            // tab in place.
            aba = modelo;
            return;
        }
        Console.WriteLine($"nenhum modelo registrado com '{nome}'");
    }

    /// <summary>
    /// Null for a null name or no match. Two module-less names therefore compare equal in Abrir's
    /// ranking.
    /// </summary>
    private static string Modulo(string nomeTipo) => nomeTipo == null ? null : Modulos.FirstOrDefault(nomeTipo.Contains);

    private static void Atribuir(object modelo, string caminho, string texto)
    {
        var (alvo, propriedade) = Resolver(modelo, caminho);
        // Fails when the property has no setter or only a non-public one.
        if (!propriedade.CanWrite || propriedade.SetMethod?.IsPublic != true) throw new InvalidOperationException($"{propriedade.Name} é somente leitura");
        propriedade.SetValue(alvo, Converter(texto, propriedade.PropertyType));
    }

    // "Nome.Sub.Outro": o objeto que tem a última propriedade do caminho, e ela.
    private static (object, PropertyInfo) Resolver(object modelo, string caminho)
    {
        // Each segment matches case-insensitively. A null intermediate value throws, naming the
        // property that was null.
        var nomes = caminho.Split('.');
        var alvo = modelo;
        PropertyInfo propriedade = null;
        for (var i = 0; i < nomes.Length; i++)
        {
            if (i > 0) alvo = propriedade.GetValue(alvo) ?? throw new InvalidOperationException($"{propriedade.Name} é nulo");
            propriedade = Propriedades(alvo.GetType()).FirstOrDefault(p => Mesmo(p.Name, nomes[i]))
                          ?? throw new InvalidOperationException($"propriedade '{nomes[i]}' não encontrada");
        }
        return (alvo, propriedade);
    }

    private static bool Simples(Type tipo)
    {
        // Unwraps Nullable, so int? counts as simple. bool and char are primitive, so they count
        // too.
        tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
        return tipo.IsPrimitive || tipo.IsEnum || tipo == typeof(string) || tipo == typeof(decimal);
    }

    // Texto para o tipo: string, números, bool, enums, anuláveis desses, e tipos com um construtor de um valor simples (ex.: Metre).
    private static object Converter(string texto, Type tipo)
    {
        // For a nullable type, the text "" (as in "X=") or "null" gives null; otherwise the
        // underlying type is converted.
        if (Nullable.GetUnderlyingType(tipo) is { } subjacente)
            return texto is "" or "null" ? null : Converter(texto, subjacente);
        if (tipo == typeof(string)) return texto;
        if (tipo.IsEnum) return Enum.Parse(tipo, texto, ignoreCase: true);
        // Commas become dots, so "3,5" parses as 3.5 under the invariant culture.
        if (Simples(tipo)) return Convert.ChangeType(texto.Replace(',', '.'), tipo, CultureInfo.InvariantCulture);
        // Uses the first public constructor with one simple parameter and converts the text for
        // that parameter recursively.
        var construtor = tipo.GetConstructors().FirstOrDefault(c => c.GetParameters() is [var p] && Simples(p.ParameterType))
                         ?? throw new FormatException($"tipo {tipo.Name} não suportado");
        return construtor.Invoke(new[] { Converter(texto, construtor.GetParameters()[0].ParameterType) });
    }

    private static string Valor(object valor)
    {
        if (valor == null) return "null";
        // Checked before the IEnumerable test, because a string would otherwise be listed
        // character by character.
        if (valor is string s) return "\"" + s + "\"";
        if (valor is not IEnumerable colecao) return valor.ToString();
        var itens = colecao.Cast<object>().ToList();
        // Shows the count and at most ten items. For 12 items the output is "[12] " followed by
        // the first ten and "; ...".
        return $"[{itens.Count}] " + string.Join("; ", itens.Take(10).Select(Item)) + (itens.Count > 10 ? "; ..." : "");
    }

    // Um item como a view o mostra: pelo seu ToString, ou, sem ele, pelas suas propriedades públicas.
    private static string Item(object item)
    {
        if (item == null) return "null";
        // ToString counts as overridden when its declaring type is not object. Otherwise the item
        // is shown by its properties, with Valor applied to each.
        if (item.GetType().GetMethod("ToString", Type.EmptyTypes)!.DeclaringType != typeof(object)) return item.ToString();
        return string.Join(", ", Propriedades(item.GetType()).Select(p => p.Name + " = " + Valor(p.GetValue(item))));
    }

    private static bool Mesmo(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public static string Mensagem(Exception e)
    {
        while (e is TargetInvocationException or AggregateException && e.InnerException != null) e = e.InnerException;
        return e.GetType().Name + ": " + e.Message;
    }
}

/// <summary>Contexto de sincronização do console: roda no pool de threads e mostra as exceções (ex.: de métodos async void).</summary>
internal sealed class ContextoConsole : SynchronizationContext
{
    /// <summary>
    /// Post runs callbacks on the thread pool, not on one fixed thread. Executar re-installs this
    /// context there, so later continuations come back through it.
    /// </summary>
    public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => Executar(d, state));
    public override void Send(SendOrPostCallback d, object state) => Executar(d, state);
    /// <summary>
    /// The context has no state, so the same instance serves as the copy.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;

    private void Executar(SendOrPostCallback d, object state)
    {
        // The previous context is restored afterwards, so the pool thread does not keep this one
        // after the callback.
        var anterior = Current;
        SetSynchronizationContext(this);
        try { d(state); }
        catch (Exception e) { Console.WriteLine("Erro: " + Tela.Mensagem(e)); }
        finally { SetSynchronizationContext(anterior); }
    }
}
