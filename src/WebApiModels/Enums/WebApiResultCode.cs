namespace WebApiModels.Enums
{
	// The result code of a web-backend answer; WebApiClient turns it into a GameOverlay.Error.
	public enum WebApiResultCode
	{
		Ok = 0,
		// the method is not known to the backend
		UnknownMethod = 1,
		// the request misses a field or has a bad one
		BadRequest = 2,
		// the session token is missing or ran out
		NotAuthorized = 3,
		// the backend could not do what was asked
		ServerError = 4
	}
}
