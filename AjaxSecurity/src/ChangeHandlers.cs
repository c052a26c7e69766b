/*
 * Four event delegate types that share one shape: each receives the changed object as an untyped
 * argument.
 */
namespace AjaxSecurity
{
    public delegate void AlarmChangeHandler(object changedObject);

    public delegate void ErrorChangeHandler(object changedObject);

    public delegate void NightModeChangeHandler(object changedObject);

    public delegate void StateChangeHandler(object changedObject);
}
