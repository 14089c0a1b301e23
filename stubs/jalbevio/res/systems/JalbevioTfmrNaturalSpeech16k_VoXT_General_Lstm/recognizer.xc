Placeholder for the recognizer resource that the installed product lays here; the engine stand-in only checks that it exists.
