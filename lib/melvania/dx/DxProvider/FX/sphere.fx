// Placeholder: the effect file is not in the tree; the Direct3D stand-in draws nothing.
