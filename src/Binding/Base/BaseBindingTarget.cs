namespace Binding.Base
{
    // A plain view model whose properties a view binds to by name.
    public class BaseBindingTarget
    {
    }
}
