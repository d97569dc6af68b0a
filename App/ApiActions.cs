/*
 * Delegate types for API callbacks: empty responses, errors and transfer progress counts.
 */
using VALVIDEX.Api;
using VALVIDEX.Api.Forge.OSS;

public delegate void ApiEmptyResponseAction(ApiEmptyResponse emptyResponse);
public delegate void ApiErrorAction(ApiError error);
public delegate void ApiProgressAction(ulong received, ulong expected);
