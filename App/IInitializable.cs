/// <summary>
/// Something set up once after it is built: Zenject's initializable, named so that code need not
/// refer to Zenject (like InjectAttribute), so the container still calls Initialize.
/// </summary>
public interface IInitializable : Zenject.IInitializable
{
}
