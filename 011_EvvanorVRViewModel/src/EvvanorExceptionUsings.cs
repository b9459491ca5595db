// The view models catch and throw the exception of 004 by its bare name, without importing Evvanor.VR.Entities
// (whose Order, Distributor, ... would clash with the web-service data contracts they use).
global using EvvanorException = Evvanor.VR.Entities.EvvanorException;
global using EvvanorExceptionType = Evvanor.VR.Entities.EvvanorExceptionType;
