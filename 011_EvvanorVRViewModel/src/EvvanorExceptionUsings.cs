// The view models take the error kinds from the client proxy's namespace, where one EvvanorException served all parts;
// it stands in 004 (Evvanor.VR.Entities) beside the other server types, whose names the client's types share.
global using EvvanorException = Evvanor.VR.Entities.EvvanorException;
global using EvvanorExceptionType = Evvanor.VR.Entities.EvvanorExceptionType;
