namespace VeldeLin
{
    /// <summary>
    /// Тело запроса к сервису обращений (BaseLoginParams и его наследники): SoCore сериализует его в JSON.
    /// </summary>
    public interface IParams
    {
    }
}
