// Placeholder: a script of the file manager bundle that the plain client (FileManager.js) does not need.
